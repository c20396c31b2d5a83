/*
 * Holds a display name, a port type and opaque data for one selectable port. ToString shows the
 * name. ConstructPort builds the port by reflection, passing this object as the constructor's only
 * argument.
 */
using System;

namespace Ixvalin.Comm {

    public class CommPortParams {
        #region fields
        private string _DispName;
        private Type _Class;

        #endregion

        #region properties
        public object PrivateData { get; private set; }
        public object[] Params { get; private set; }

        #endregion

        #region constructors

        public CommPortParams(string aDispName, Type aClass, object privdata, object[] pars)
        {
            _DispName = aDispName;
            _Class = aClass;

            PrivateData = privdata;
            Params = pars;

        }

        #endregion

        public override string ToString() { return _DispName; }

        #region Metods

        /// <summary>
        /// The type in _Class needs a public constructor that takes a single CommPortParams;
        /// without one, Activator.CreateInstance throws MissingMethodException.
        /// </summary>
        public object ConstructPort() { return Activator.CreateInstance(_Class, this); }

        #endregion
    }

}
