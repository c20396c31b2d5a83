/*
 * Base class for sensors that record measurements, keep a running measurement rate, and pass each
 * measurement to subscribers. A subclass calls OnSensorMeasured with each new value; that call
 * updates the statistics under lock(this), stores the value, then raises SensorMeasured outside
 * the lock. Subscribers are added and removed without locking, using a compare-and-swap retry
 * loop. Assigning Saver runs the detach hook for the old writer before the attach hook for the new
 * one.
 */
using System;
using System.Threading;
using Ixvalin.Comm.PipeFile;
using Ixvalin.Mathematics;
using Ixvalin.Utils.Log;

namespace Sensors
{
    /// <summary>
    /// Base class for sensors
    /// Should be thread safe (at least get/set should be)
    /// </summary>
    public class Sensor : ISensor
    {
        /// <summary>
        /// The rate is recomputed once more than this many ticks have passed since the window
        /// started.
        /// </summary>
        private const long StatTime = 10000000; //= TimeSpan.TicksPerSecond (ticks per second)
        private SensorStatistics _Statistics;
        /// <summary>
        /// Zero means no window has started; the first measurement sets it to that frame's time.
        /// </summary>
        private long _FrameTime = 0;
        private int _FrameCount = 0;
        protected PipeFileWriter _FsSaver = null;
        private Action<object, object> _SensorMeasured;
        private Placement _SensorPlacement;
        private object _SensorMeasValue;
        public Placement SensorPlacement { 
            get { return _SensorPlacement; }   
            set { _SensorPlacement = value; }   
        }
        public event Action<object, object> SensorMeasured
        {
            add
            {
                Action<object, object> initialHandler, newHandler;
                // If another thread changed the handler list between the read and CompareExchange,
                // the swap fails and the loop runs again on the newer list, so neither change is
                // lost.
                do
                {
                    initialHandler = _SensorMeasured;
                    newHandler = (Action<object, object>) Delegate.Combine(initialHandler, value);
                }
                while (initialHandler != Interlocked.CompareExchange(ref _SensorMeasured, newHandler, initialHandler));
            }
            remove
            {
                Action<object, object> initialHandler, newHandler;
                // Removing a handler that was never added leaves the list unchanged, so this loop
                // ends on its first pass.
                do
                {
                    initialHandler = _SensorMeasured;
                    newHandler = (Action<object, object>)Delegate.Remove(initialHandler, value);
                }
                while (initialHandler != Interlocked.CompareExchange(ref _SensorMeasured, newHandler, initialHandler));
            }
        }
        public object SensorMeasValue { 
            get { return _SensorMeasValue; } 
            protected set { _SensorMeasValue = value; }
        }
        public PipeFileWriter Saver 
        {
            get { return _FsSaver;}
            set
            {
                // Both hooks run while this lock is held. Assigning the same writer again detaches
                // it and then attaches it again.
                lock(this)
                {
                    if (_FsSaver != null) OnSaverDetached(_FsSaver);
                    _FsSaver = value;
                    if (_FsSaver != null) OnSaverAttached(_FsSaver);
                }
            }
        }	
        public SensorStatistics Statistics
        {
            get
            {
                lock (this)
                {
                    return _Statistics; 
                }
            }
        }

        public Sensor()
        {
            // Starts at the origin with no rotation.
            SensorPlacement = new Placement(0, 0, 0, Quaternion.Identity);
        }

        public Sensor(Placement p)
        {
            SensorPlacement = p;
        }

        public void OnSensorMeasured(object measurement)
        {
            long now, dt;
            lock(this)
            {
                now = DateTime.Now.Ticks;
                _FrameCount++;
                _Statistics.Count++;
                if (_FrameTime == 0)
                    _FrameTime = now;
                dt = now - _FrameTime;  // if now < frameTime frame time will be wrong for ever...
                // For example, 25 frames over 12,000,000 ticks (1.2 s) gives 25 * 1e7 / 1.2e7,
                // about 20.8 per second. A new window then starts at this frame.
                if (dt > StatTime) 
                {
                    // timeouts are not strict (FPS not exactly 1Hz...)
                    _Statistics.Frequency = _FrameCount*1e7f/dt;
                    _FrameCount = 0;
                    _FrameTime = now;
                }
            }

            SensorMeasValue = measurement;
            // The field is read once, so a handler removed on another thread after the check
            // cannot leave it null at the call.
            Action<object, object> handler = _SensorMeasured;
            if (handler != null)
                handler(this, measurement);
        }

        protected virtual void OnSaverAttached(PipeFileWriter saver)
        {
            Logger.Log("Sensor attached to saver");
        }

        protected virtual void OnSaverDetached(PipeFileWriter saver)
        {
            Logger.Log("Sensor detached from saver");
        }
    }
}
