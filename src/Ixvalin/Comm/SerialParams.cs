/*
 * Describes a serial line setup: speed, framing, flow control, timeouts, buffer sizes and XON/XOFF
 * bytes. It prints the setup in the short "speed,bits,parity,stop" form, and the extension methods
 * turn the parity and stop-bit enums into the letters and numbers that ToString joins. Both
 * constructors give the same defaults for everything they don't take: buffers of 4096 and 2048, no
 * flow control and zero XON/XOFF bytes.
 */
namespace Ixvalin.Comm {
    public static class SerialParamsExtensions
    {
        /// <summary>
        /// Maps each parity to one letter; a value outside the enum, such as a cast integer, gives
        /// "?".
        /// </summary>
        public static string ToSingleChar(this SerialParams.EParity par)
        {
            switch(par)
            {
                case SerialParams.EParity.None: return "N";
                case SerialParams.EParity.Even: return "E";
                case SerialParams.EParity.Odd: return "O";
                case SerialParams.EParity.Mark: return "M";
                case SerialParams.EParity.Space: return "S";
                default: return "?";
            }
        }

        /// <summary>
        /// Despite the method name, OneHalf gives the three-character text "1.5", so the result is
        /// not always one character.
        /// </summary>
        public static string ToSingleChar(this SerialParams.EStopBits par)
        {
            switch (par)
            {
                case SerialParams.EStopBits.One: return "1";
                case SerialParams.EStopBits.OneHalf: return "1.5";
                case SerialParams.EStopBits.Two: return "2";
                default: return "?";
            }
        }
    }

    public class SerialParams
    {
		#region enumerations
        /// <summary>
        /// None is 0 and the other values are distinct bits (1, 2, 4).
        /// </summary>
        public enum EFlowControl
        {
            None = 0,
            RtsCts = 1,
            DtrDsr = 2,
            XonXoff = 4
        }

        public enum EParity
        {
            None = 0,
            Odd = 1,
            Even = 2,
            Mark = 3,
            Space = 4
        }

        public enum EStopBits
        {
            One = 0,
            OneHalf = 1,
            Two = 2
        }


        #endregion

        #region props

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public EStopBits StopBits { get; set; }
        public EParity Parity { get; set; }
        public EFlowControl FlowControl { get; set; }

        /// <summary>
        /// 0 znamena block forever
        /// </summary>        
        public int ReadTimeout { get; set; }

        /// <summary>
        /// 0 znamena block forever
        /// </summary>
        public int WriteTimeout { get; set; }

        /// <summary>
        /// velikost bufferu prijmu
        /// </summary>
        public int ReadBufferSize { get; set; }

        /// <summary>
        /// velikost bufferu odesilani
        /// </summary>
        public int WriteBufferSize { get; set; }

        public byte CharXon { get; set; }
        public byte CharXoff { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Timeouts start at 0, and the buffer sizes, flow control and XON/XOFF bytes get the
        /// defaults shared with the other constructor.
        /// </summary>
        public SerialParams(int aBaudRate,int aDataBits, EParity aParity,EStopBits aStopBits)
        {
            BaudRate = aBaudRate;
            DataBits = aDataBits;
            Parity = aParity;
            StopBits = aStopBits;

            ReadTimeout = 0;
            WriteTimeout = 0;

            ReadBufferSize = 4096;
            WriteBufferSize = 2048;

            FlowControl = EFlowControl.None;

            CharXon = 0;
            CharXoff = 0;

        }

        /// <summary>
        /// Same defaults as the four-argument constructor, except that the caller sets both
        /// timeouts.
        /// </summary>
        public SerialParams(int aBaudRate, int aDataBits, EParity aParity, EStopBits aStopBits, int aReadTimeout, int aWriteTimeout)
        {
            BaudRate = aBaudRate;
            DataBits = aDataBits;
            Parity = aParity;
            StopBits = aStopBits;

            ReadTimeout = aReadTimeout;
            WriteTimeout = aWriteTimeout;

            ReadBufferSize = 4096;
            WriteBufferSize = 2048;

            FlowControl = EFlowControl.None;

            CharXon = 0;
            CharXoff = 0;

        }



        #endregion

        #region Metody

        public override string ToString()
        {
            // Joins the four fields with commas, using one letter for parity. Example: 9600 baud,
            // 8 data bits, Even parity and One stop bit give "9600,8,E,1"; OneHalf stop bits would
            // give "...,1.5".
            return BaudRate.ToString() + "," + DataBits.ToString() + "," + Parity.ToSingleChar() + "," + StopBits.ToSingleChar();
        }

        #endregion
    }
}
