#region Import

using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Globalization;



#endregion


namespace EpsonC3Com {

    /// <summary>
    /// One instance owns one TCP link to the controller and keeps a single reply state in RecBlock,
    /// so each new command resets what the previous one left there.
    /// </summary>
    public class TcpC3Com {


        #region Data

        //TCP parameters
        // Zde zmena IP adresy a portu
        public String IP_Addr = "10.0.41.10";
        public Int32 PortNum = 2000;
        
        /// <summary>
        /// This is the reply deadline in milliseconds for ordinary commands.
        /// </summary>
        public Double TimeoutVal = 25000; //timeout pro paket

        /// <summary>
        /// This is the deadline in milliseconds for the reply to L. Missing it ends in Disconnect
        /// rather than Timeout.
        /// </summary>
        public double TimeoutValLTransp = 2000;

        public bool TryAlive = false;   //kontrola spojeni
        /// <summary>
        /// The keep-alive period in milliseconds, used only when the timer is first created.
        /// </summary>
        public Double TryAliveVal = 10000;

        public bool CheckSendCoord = false; //Podminenost odeslani na spravnost souradnic
        /// <summary>
        /// When false, no read is started, SentData keeps the previous command name and no DataRead
        /// is raised.
        /// </summary>
        public bool GetResponse = true; //Zda se maji cist odpovedi a t˝m opoŞdint odeslßnν dalÜνch pŘÝkazŰ
        public bool GetTimeout = true;  //opozdeni odpovedi - potreba pro nastaveni timeoutu
        public delegate void DataReadHandler();//delegat pro oznaceni resici funkce
        public event DataReadHandler DataRead;//udalost kvuli oznaceni zacatku precteni dat


        /// <summary>
        /// Read sets this when an L is sent. If another command replaces SentData before that read
        /// completes, the completion is not ended with EndRead and never reaches Received. The flag
        /// is only cleared, so that L exchange yields no parse and no state change.
        /// </summary>
        private bool nValidatedTransp = false; //Pro odebrani posledniho precteni v prubehu odeslani D (kontrola spojeni)

        

        public delegate void CloseHandler(); //delegat kvuli uzavreni spojeni
        public event CloseHandler ClosingConnection;//udalost kvuli uzavreni spojeni

        

        TcpClient clientInst;   //instance schranky
        NetworkStream streamInst;   //instance proudu vuci pocitaci
        System.Timers.Timer trAliveTimer;   //Timer  kvuli sledovani stavu

        System.Timers.Timer trReadTimeout;  //Timer kvuli sledovani timeoutu

        //Pro obsluhu threadu + volani metod
        private SynchronizationContext contextThread;

        /// <summary>
        /// ErrorShow writes to the console for both Console and MessBox. None silences it.
        /// </summary>
        public MessType ErrMessage = MessType.MessBox;  //typ zobrazeni chyb
        public MessType InfoMessage = MessType.Console;  //typ zobrazeni informaci  

        /// <summary>
        /// Every keep-alive tick also refreshes this from the socket, on a timer thread.
        /// </summary>
        public Boolean Connected = false;   //Zda je vytvorene spojeni
        public Boolean Initialized = false; //Zda jsou stroje inicializovane

        public Boolean Validated = false;   //Informace ze prijata spravna potvrzovaci zprava - pouze do ReceiveParser

        /// <summary>
        /// This is the name of the command whose reply is awaited. "L" marks a keep-alive probe and
        /// switches the timeout, the final state and event raising.
        /// </summary>
        public String SentData = String.Empty;  //Zda se odesilaji data - musi se cist toto

        public ReceiveBlock RecBlock;   //Blok pro prijem dat


        /// <summary>
        /// The frame terminator and argument separator shared by every command.
        /// </summary>
        private string dEnd = "\n";
        private string dDel = " ";

        /// <summary>
        /// Typ zobrazeni zprav
        /// </summary>
        public enum MessType {
            None = 0,
            Console = 1,
            MessBox = 2,
        }

        /// <summary>
        /// Stav napajeni
        /// </summary>
        public enum PowerState {
            Off = 0,
            Low = 1,
            High = 2,
        }

        /// <summary>
        /// Typ prikazu PullM
        /// </summary>
        public enum PullType {
            GetAndLeave = 0,
            LeaveAndGet = 1,
        }

        /// <summary>
        /// Parametry Init pro spusteni
        /// </summary>
        public class InitPar {
            /// <summary>
            /// Rychlost [%]
            /// </summary>
            public Double Speed = 0;
            /// <summary>
            /// Zrychleni [%]
            /// </summary>
            public Double Accel = 0;
            /// <summary>
            /// Zpomaleni [%]
            /// </summary>
            public Double Decel = 0;
            /// <summary>
            /// RychlostS [mm/s]
            /// </summary>
            public Double SpeedS = 0;
            /// <summary>
            /// ZrychleniS [mm/s]
            /// </summary>
            public Double AccelS = 0;
            /// <summary>
            /// ZpomaleniS [mm/s]
            /// </summary>
            public Double DecelS = 0;
        }
        #endregion


        #region "Init commands"

        /// <summary>
        /// Konstruktor bez parametru
        /// </summary>
        public TcpC3Com() {
            // numInst counts instances: each constructor adds one, and the finalizer removes one
            // without going below zero.
            numInst++;
            RecBlock = new ReceiveBlock();
            // The read timer is created by the first Read that needs a deadline.
            trReadTimeout = null; //Timer nastaveny kdyz je potreba

            CreateContext();
        }

        static int numInst = 0; //Pocet instanci
        /// <summary>
        /// Konstruktor s parametr
        /// </summary>
        /// <param name="inIP">IPv4 dekadicky</param>
        /// <param name="inPort">Port schranky</param>
        public TcpC3Com(string inIP, int inPort) {

            numInst++;

            IP_Addr = inIP;
            PortNum = inPort;

            RecBlock = new ReceiveBlock();
            trReadTimeout = null; //Timer nastaveny kdyz je potreba

            CreateContext();
        }

        /// <summary>
        /// Destruktor
        /// </summary>
        ~TcpC3Com() {
            if (numInst > 0) {
                numInst--;
            }
        }

        /// <summary>
        /// Vytvori se context pro thread
        /// </summary>
        private void CreateContext() {

            // Events are posted to the context captured here. The object must therefore be built
            // on a thread that has one, such as a Windows Forms UI thread. On a plain console or
            // thread-pool thread, Current is null and the constructor throws.
            contextThread = SynchronizationContext.Current;

            if (contextThread == null) {
                throw new Exception("SynchronizationContext Err");
            }
        }
        #endregion


        #region Connection

        /// <summary>
        /// Pripoji se ke schrance daneho pocitace.
        /// Potreba nejdrive nastavit IP adresu a port!!
        /// </summary>
        /// <returns>True pokud proslo</returns>
        public bool Connect() {

            // The TcpClient constructor resolves the host and connects synchronously, blocking the
            // caller until it succeeds or fails.
            try {

                //vytvoreni spojeni
                clientInst = new TcpClient(IP_Addr, PortNum);
                //vytvoreni proudu
                streamInst = clientInst.GetStream();

                //Timer kontroly
                TryAliveSet(TryAlive, TryAliveVal);

                InfoShow("Communication channel opened");
                Connected = true;
                return true;

            } catch (SocketException err) {

                // Both Console and MessBox write to the console here. Exceptions other than
                // SocketException propagate to the caller.
                if (ErrMessage == MessType.MessBox)
                    Console.WriteLine("Chyba soketu");
                else if (ErrMessage == MessType.Console)
                    Console.WriteLine("SocketException: {0}", err);

                Connected = false; //Nesouhlasi s libovolnym parametrem stroj ani parametry nejsou inicializovany
                return false;
            }
        }

        /// <summary>
        /// Bezpecne uzavreni spojeni
        /// </summary>
        /// <returns>True pokud proslo</returns>
        public bool Close() {

            // Closing an unconnected instance returns false and raises no ClosingConnection.
            if (!Connected)
                return false;

            //Pokus o uzavreni vseho nerizene
            try {

                //uzavreni
                if (clientInst != null)
                    clientInst.Close(); //Take uzavre proud
                // The keep-alive timer is stopped but kept, so TryAliveSet can restart it after a
                // reconnect.
                if (trAliveTimer != null)
                    trAliveTimer.Stop();


                InfoShow("Communication channel closed");

                Connected = false;
                Initialized = false;

                // The event is posted, not invoked, so handlers run later on the constructing
                // thread, even when Close is called from a timer or I/O thread.
                InvokeCloseEvent();   //zeptam se zda je delegate naplnen

                return true;

            } catch (SocketException err) {

                ErrorShow("SocketException during closing: " + err.Message);

                Connected = false;

                InvokeCloseEvent();   //zeptam se zda je delegate naplnen

                return false;

            }
        }

        /// <summary>
        /// vyvola event kvuli uzavreni spojeni
        /// </summary>
        private void InvokeCloseEvent()
        {
            //resici operace z threadu
            contextThread.Post(state =>
            {

                // Copying the delegate first means a handler removed on another thread between the
                // check and the call cannot cause a NullReferenceException.
                CloseHandler handler = ClosingConnection;
                if (handler != null)
                {
                    //je zde naplnen - muze se zavolat
                    handler();
                }
            }, null);
        }


        #region Show Information

        /// <summary>
        /// Zobrazi informace
        /// </summary>
        /// <param name="message">Zprava</param>
        private void InfoShow(string message) {
            if (InfoMessage != MessType.None)
                Console.WriteLine(message);
        }

        /// <summary>
        /// Zobrazi informace o chybe
        /// </summary>
        /// <param name="message">Zprava o chybe</param>
        private void ErrorShow(string message) {

            if (ErrMessage == MessType.Console)
                Console.WriteLine(message);
            else if (ErrMessage == MessType.MessBox)
                Console.WriteLine(message);
        }

        /// <summary>
        /// Zobrazi informace o chybe
        /// </summary>
        /// <param name="err">Zprava o chybe</param>
        private void SendingError(Exception err) {

            ErrorShow("Error during sending: " + err.Message);
            Close();
        }

        #endregion

        #endregion

        #region "Sending Commands"

        /// <summary>
        /// Zacatek odesıl·nν pr˝kazu
        /// </summary>
        /// <param name="from">Z jakΘho pr˝kazu se odesφl·</param>
        void StartSendingProc(string from) {

            RecBlock.ReceiveData = String.Empty;
        }

        /// <summary>
        /// Zalozi cteni odpovedi
        /// </summary>
        /// <param name="from">Z jakeho prikazu se odesila</param>
        void ReadResponse(string from) {

            if (GetResponse) {
                SentData = from;    //Na co se ceka?
                Read();
            }
        }
        #endregion


        #region "Level 1 Commands"

        /// <summary>
        /// Posle prikaz Init pro vychozi pozici a zacatek provozu
        /// </summary>
        /// <returns>True pokud probehlo</returns>
        public bool SendInit() {

            if (!Connected)
                return false;

            try {

                const string dataT = "Init";

                // All commands use one frame layout: '!' for actions or '?' for queries, then the
                // command name and "\n", then the arguments separated by single spaces and ended
                // by "\n". Init has no arguments, so it is just "!Init\n".
                string dataS = "!" + dataT + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                // The previous reply text is cleared before writing, so it cannot be taken for the
                // answer to this command.
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                // Initialized is set as soon as the write succeeds, without waiting for the
                // controller's reply. Close clears it.
                Initialized = true;

                // This records the command name in SentData and starts the read. The parser later
                // requires the reply to begin with this name.
                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz Init pro vychozi pozici a zacatek provozu se specifikovanim parametru rychlosti
        /// </summary>
        /// <param name="power">Vypnuti ci zapnuti [VYP(0)/NIZKY(1)/VYSOKY(2)] vyssi sousledne posila vsechny prednosti</param>
        /// <param name="parameters">speed --> Rychlost [%]; accel --> Zrychleni [%]; decel --> Zpomaleni [%], 
        /// speedS --> RychlostS [mm/s]; accelS --> ZrychleniS [mm/s]; decelS --> ZpomaleniS [mm/s]</param>
        /// <returns>True pokud probehlo</returns>
        public bool SendInitS(PowerState power, InitPar parameters)
        {

            if (!Connected)
                return false;

            try {

                const string dataT = "InitS";

                string dataS = "!" + dataT + dEnd;
                // For PowerState.High with all speeds 50, the frame is "!InitS\n2 50 50 50 50 50
                // 50\n". InvariantCulture keeps '.' as the decimal separator under any Windows
                // locale, so 12.5 goes out as "12.5", not "12,5".
                dataS += ((Int32)power).ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.Speed.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.Accel.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.Decel.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.SpeedS.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.AccelS.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += parameters.DecelS.ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                Initialized = true;

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz Power pro zapnuti ci vypnuti
        /// </summary>
        /// <param name="power">Vypnuti ci zapnuti [VYP(0)/NIZKY(1)/VYSOKY(2)] vyssi sousledne posila vsechny prednosti</param>
        /// <returns>True pokud probehlo</returns>
        public bool SendPower(PowerState power) {

            if (!Connected)
                return false;

            try {

                const string dataT = "Power";

                string dataS = "!" + dataT + dEnd;
                // PowerState.Low sends "!Power\n1\n".
                dataS += ((Int32)power).ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                Initialized = true;

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz Exit pro ukonceni provozu
        /// </summary>
        /// <returns>True pokud probehlo</returns>
        public bool SendClose() {

            if (!Connected)
                return false;

            try { 

                const string dataT = "Exit";

                string dataS = "!" + dataT + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }

        }

        #endregion


        #region "Level 2 Commands"

        /// <summary>
        /// Posle prikaz DI pro zjisteni vstupního vstupu
        /// </summary>
        /// <param name="inputNum">Číslo vstupu</param>
        /// <returns>Pokud je vše v pořádku vrací</returns>
        public bool SendDI(byte inputNum) {

            if (!Connected)
                return false;

            try {

                const string dataT = "DI";

                // '?' marks a query, so SendDI(4) sends "?DI\n4\n".
                string dataS = "?" + dataT + dEnd;
                dataS += inputNum.ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                Initialized = true;

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz DO pro nastaveni vystupního vstupu
        ///Na zaklade prikazu lze i vypinat: outputNum=0; outputVal=false
        /// </summary>
        /// <param name="outputNum">Číslo výstupu</param>
        /// <param name="outputVal">Hodnota nastavená výstupu pro gripper TRUE zavrene</param>
        /// <returns>Pokud je vše v pořádku vrací TRUE</returns>
        public bool SendDO(byte outputNum, bool outputVal) {

            if (!Connected)
                return false;

            try {

                const string dataT = "DO";

                string dataS = "!" + dataT + dEnd;
                dataS += outputNum.ToString(CultureInfo.InvariantCulture) + dDel;
                // Convert.ToByte maps true to 1 and false to 0, so SendDO(3, true) sends "!DO\n3
                // 1\n".
                dataS += Convert.ToByte(outputVal).ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                Initialized = true;

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }

        }

        /// <summary>
        /// Posle prikaz DOR pro zjisteni stavu vystupu
        /// </summary>
        /// <param name="outputNum">Číslo výstupu</param>
        /// <returns>Pokud je vše v pořádku vrací</returns>
        public bool SendDOR(byte outputNum) {

            if (!Connected)
                return false;

            try {

                const string dataT = "DOR";

                string dataS = "?" + dataT + dEnd;
                dataS += outputNum.ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);
                Initialized = true;

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        #endregion

        #region "Level 3 Commands"

        /// <summary>
        /// Posle prikaz Go pro jízdu na souřadnici
        /// </summary>
        /// <param name="inCoord">Cílové souřadnice [mm;°]; +-</param>
        /// <returns>Pokud je vše v pořádku vrací</returns>
        public bool SendGo(RobCoord.XYZ inCoord) {

            if (!Connected)
                return false;

            try {

                // The check runs before any byte is framed or written.
                if (CheckSendCoord)
                    inCoord.CheckCoord(true);

                const string dataT = "Go";

                string dataS = "!" + dataT;
                // Six values in x y z u v w order on one line, each taken from its Str text.
                dataS += dEnd + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str
                  + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz GoM pro jízdu na souřadnici s případným uchopením
        /// </summary>
        /// <param name="magnet">Magnetová svorka; TRUE = zavřená</param>
        /// <param name="inCoord">Cílové souřadnice [mm;°]; +-</param>
        /// <returns>Pokud je vše v pořádku vrací TRUE; jinak chybu</returns>
        public bool SendGoM(bool magnet, RobCoord.XYZ inCoord) {

            if (!Connected)
                return false;

            try {

                if (CheckSendCoord)
                    inCoord.CheckCoord(true);

                const string dataT = "GoM";

                string dataS = "!" + dataT + dEnd;
                // The magnet flag comes before the six coordinates, as in "!GoM\n1 x y z u v w\n",
                // where 1 means closed.
                dataS += Convert.ToByte(magnet).ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str
                  + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz Move pro přímočarý pohyb do polohy
        /// </summary>
        /// <param name="inCoord">Cílové souřadnice [mm;°]; +-</param>
        /// <returns>Pokud je vše v pořádku vrací TRUE; jinak chybu</returns>
        public bool SendMove(RobCoord.XYZ inCoord) {

            if (!Connected)
                return false;

            try {

                if (CheckSendCoord)
                    inCoord.CheckCoord(true);

                const string dataT = "Move";

                string dataS = "!" + dataT;
                dataS += dEnd + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str
                  + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz Arc pro pohyb da zadanych souradnic pres mezibod
        /// </summary>
        /// <param name="destCoord">Cílové souřadnice [mm;°]</param>
        /// <param name="middleCoord">Souřadnice mezibodu [mm;°]</param>
        /// <returns>Pokud je vše v pořádku vrací TRUE; jinak chybu</returns>
        public bool SendArc(RobCoord.XYZ destCoord, RobCoord.XYZ middleCoord) {

            if (!Connected)
                return false;

            try {

                if (CheckSendCoord) {
                    destCoord.CheckCoord(true);
                    middleCoord.CheckCoord(true);
                }

                const string dataT = "Arc";

                string dataS = "!" + dataT;

                // The destination ends with a space instead of "\n", so the destination and the
                // intermediate point form one line of twelve values.
                dataS += dEnd + destCoord.x.Str + dDel + destCoord.y.Str + dDel + destCoord.z.Str
                  + dDel + destCoord.u.Str + dDel + destCoord.v.Str + dDel + destCoord.w.Str + dDel;

                dataS += middleCoord.x.Str + dDel + middleCoord.y.Str + dDel + middleCoord.z.Str
                  + dDel + middleCoord.u.Str + dDel + middleCoord.v.Str + dDel + middleCoord.w.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz PullM 
        /// </summary>
        /// <param name="posACoord">Pozice zdroje</param>
        /// <param name="posBCoord">Pozice drezu</param>
        /// <param name="height">Výška manipulace I</param>
        /// <param name="pullType">Jak se má dopadnout na místo drezu</param>
        /// <returns>Pokud je vše v pořádku vrací TRUE; jinak chybu</returns>
        public bool SendPullM(RobCoord.XYZ posACoord, RobCoord.XYZ posBCoord, double height, PullType pullType) {

            if (!Connected)
                return false;

            try {

                const string dataT = "PullM";

                string dataS = "!" + dataT + dEnd;

                // The layout is the pull type, six values of source A, the height, then only x, y
                // and z of B: eleven values on one line.
                dataS += ((Int32)(pullType)).ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += posACoord.x.Str + dDel + posACoord.y.Str + dDel
                    + posACoord.z.Str + dDel + posACoord.u.Str + dDel
                    + posACoord.v.Str + dDel + posACoord.w.Str + dDel;

                dataS += height.ToString(CultureInfo.InvariantCulture) + dDel;
                dataS += posBCoord.x.Str + dDel + posBCoord.y.Str + dDel + posBCoord.z.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }



        /// <summary>
        /// Posle prikaz GoJnt pro jízdu na souřadnici
        /// J4 a J6 zadane samostatne
        /// </summary>
        /// <param name="inCoord">Cilove souradnice</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendGoJnt(RobCoord.JntAngl inCoord) {

            if (!Connected)
                return false;

            try {

                if (CheckSendCoord)
                    inCoord.CheckCoord(true);

                const string dataT = "GoJnt";

                string dataS = "!" + dataT;
                // The joint values are sent as J1 to J6 in order.
                dataS += dEnd + inCoord.J1.Str + dDel + inCoord.J2.Str + dDel + inCoord.J3.Str
                  + dDel + inCoord.J4.Str + dDel + inCoord.J5.Str + dDel + inCoord.J6.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz MoveJnt pro přímočarý pohyb do polohy
        /// J4 a J6 zadane samostatne
        /// </summary>
        /// <param name="inCoord">Cilove souradnice</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendMoveJnt(RobCoord.JntAngl inCoord) {

            if (!Connected)
                return false;

            try {

                if (CheckSendCoord)
                    inCoord.CheckCoord(true);

                const string dataT = "MoveJnt";

                string dataS = "!" + dataT;
                dataS += dEnd + inCoord.J1.Str + dDel + inCoord.J2.Str + dDel + inCoord.J3.Str
                  + dDel + inCoord.J4.Str + dDel + inCoord.J5.Str + dDel + inCoord.J6.Str + dEnd;

                var stream = Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz RotAll pro otoceni o vsechny 6 kloubu
        /// </summary>
        /// <param name="inCoord">uhly otoceni</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendRotAll(RobCoord.JntAngl inCoord)
        {

            if (!Connected)
                return false;

            try
            {

                const string dataT = "RotAll";

                string dataS = "!" + dataT;
                dataS += dEnd + inCoord.J1.Str + dDel + inCoord.J2.Str + dDel + inCoord.J3.Str
                    + dDel + inCoord.J4.Str + dDel + inCoord.J5.Str + dDel + inCoord.J6.Str + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }

        }


        /// <summary>
        /// Posle prikaz RotJnt pro otoceni jednoho kloubu
        /// </summary>
        /// <param name="inJNum">Cislo kloubu pro provedeni rotace [1-6]</param>
        /// <param name="inJRot">Uhel otoceni kloubu</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendRotJnt(int inJNum, double inJRot)
        {

            if (!Connected)
                return false;

            try
            {

                const string dataT = "RotJnt";

                string dataS = "!" + dataT;
                // The joint number comes first, then the angle, so SendRotJnt(2, -15.5) sends
                // "!RotJnt\n2 -15.5\n". The 1–6 range is not checked here.
                dataS += dEnd + inJNum.ToString(CultureInfo.InvariantCulture) 
                    + dDel + inJRot.ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }

        }


        /// <summary>
        /// Posle prikaz ToolS pro zadani tool vektoru z XYZ
        /// </summary>
        /// <param name="setNum">set= 0 tool= 0; nema zadny jiny. Max 15 tooly</param>
        /// <param name="inCoordIn">Vektor toolu</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendToolSet(int setNum, RobCoord.XYZ inCoordIn) {

            if (!Connected)
                return false;

            try {

                //protoze 0 nema offset
                if (setNum > 15) {
                    // Numbers above 15 are clamped to 15 and still sent. Negative numbers pass
                    // through unchanged.
                    setNum = 15;
                    ErrorShow("Unsupported number of tool set:");
                }

                string dataS;

                RobCoord.XYZ inCoord = inCoordIn.ConvertTool();

                // Tool 0 takes no offset, so it is refused before anything is written and the
                // method returns false.
                if (setNum == 0) {
                    ErrorShow("Tool set num. 0 doesn't support any offsets");
                    return false;
                } else {

                    const string dataT = "ToolS";

                    dataS = "!" + dataT;

                    dataS += dEnd + setNum.ToString(CultureInfo.InvariantCulture) + dDel + inCoord.x.Str + dDel + inCoord.y.Str + dDel + inCoord.z.Str
                  + dDel + inCoord.u.Str + dDel + inCoord.v.Str + dDel + inCoord.w.Str + dEnd;

                    var stream = Encoding.ASCII.GetBytes(dataS);
                    StartSendingProc(dataT);
                    streamInst.Write(stream, 0, stream.Length);

                    InfoShow("Sent" + dataS);

                    ReadResponse(dataT);

                    return true;

                }



            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }


        /// <summary>
        /// Posle prikaz Tool pro nastaveni jednoho z 15 nastavitelnych tool
        /// </summary>
        /// <param name="setNum">set= 0 tool= 0; nema zadny jiny. Max 15 tooly</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendTool(int setNum)
        {

            if (!Connected)
                return false;

            try
            {

                //protoze 0 nema offset
                if(setNum > 15)
                {
                    // This is the same clamp as in SendToolSet, but 0 is sent here and selects
                    // tool 0.
                    setNum = 15;
                    ErrorShow("Unsupported number of tool set:");

                    
                }

                const string dataT = "Tool";

                string dataS = "!" + dataT;
                dataS += dEnd + setNum.ToString(CultureInfo.InvariantCulture) + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }
        }


        /// <summary>
        /// Posle prikaz HomeSet  pro nastaveni domovskych pozic
        /// </summary>
        /// <param name="inJ">Souradnice v kloubech</param>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendHomeSet(Double[] inJ)
        {

            if (!Connected)
                return false;

            try
            {

                // The wire name is "HomeS", so the reply must begin with "HomeS".
                const string dataT = "HomeS";

                string dataS = "!" + dataT + dEnd;

                // inJ must hold at least six values, and only indexes 0–5 are sent. A shorter
                // array throws IndexOutOfRangeException, which the IOException handler does
                // not catch.
                for(int i = 0;i < 6;i++)
                {
                    dataS += inJ[i].ToString(CultureInfo.InvariantCulture);

                    if (i != 5)
                        dataS += dDel;


                }
                dataS += dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }
        }


        /// <summary>
        /// Posle prikaz Home pro jízdu do home pozice
        /// </summary>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendHome()
        {

            if (!Connected)
                return false;

            try
            {

                const string dataT = "Home";

                string dataS = "!" + dataT + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }
        }


        /// <summary>
        /// Posle prikaz CurPosP pro get aktualni pozice v kartezsinskych souradnicich
        /// </summary>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendCurPosP() {

            if (!Connected)
                return false;

            try {

                const string dataT = "CurPosP";

                string dataS = "?" + dataT + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        /// <summary>
        /// Posle prikaz CurPosJ pro get aktualni pozice v souradnicich kloubu
        /// </summary>
        /// <returns>Pokud je vše v poradku vrací TRUE jinak chybu</returns>
        public bool SendCurPosJ() {

            if (!Connected)
                return false;

            try {

                const string dataT = "CurPosJ";

                string dataS = "?" + dataT + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                InfoShow("Sent" + dataS);

                ReadResponse(dataT);

                return true;

            } catch (IOException err) {
                SendingError(err);
                return false;
            }
        }

        #endregion



        #region Receive commands

        /// <summary>
        /// Tyto promenne potreba kdyby se neco prijimalo
        /// </summary>
        public class ReceiveBlock {

            public enum RecState {
                Done = 0,
                Waiting,
                ValOK,
                ValError,
                Error,
                Timeout,
                Disconnect,
            }

            public RecState State;  //Stav na kterem se s precistenymi daty pracuje

            public IAsyncResult asyncResult;    //promenna pro synchronizaci

            public byte[] ReadBuffer;  //buffer pro block prijimanych dat
            public String ReceiveData = String.Empty; //Přijaté data
            public RobCoord.XYZ ReceivedXYZ = null;   //Prijate souradnice v pripade zepta se na ne
            public RobCoord.JntAngl ReceivedJntAngl = null;   //Prijate souradnice v pripade zepta se na ne
            public Boolean RecBool = false; //Načtená hodnota boolean z digitálních IO
            public Int32 RecError = 0; //Proložená chyba před ukončením
            public Int32 ReceiveLength = 0;  //delka precitane zpravy

            /// <summary>
            /// The boxed zero is only a per-block object to lock on. The read callback and the
            /// timeout handler both take it.
            /// </summary>
            public Object lockObj = 0; //promenna pro zamek
            /// <summary>
            /// 0 means a reply is awaited, 1 means the read completed and 2 means the timeout
            /// fired. Only the path that still finds 0 acts, so the callback and the timeout
            /// handler never both finish the same exchange.
            /// </summary>
            public Byte ReceivedState = 0;  //Chyba prubehu funkci během precteni se zneguje

            public ReceiveBlock() {
                // One read takes at most 180 bytes. Anything longer stays in the stream for a
                // later read.
                ReadBuffer = new Byte[180]; //vyhradni pameti pro velikost zpravy
            }
        }

        #region Timeout Control

        /// <summary>
        /// Zda se jedna o spojeni
        /// True=on
        /// False=off
        /// </summary>
        /// <param name="stat"></param>
        /// <param name="time"></param>
        public void TryAliveSet(bool stat, double time)
        {
            // The interval applies only when the timer is first created. A later call with a
            // different time reuses the existing interval.
            if (stat)
            {

                if (trAliveTimer == null)
                {
                    trAliveTimer = new System.Timers.Timer(time);
                    trAliveTimer.Elapsed += new ElapsedEventHandler(trAliveTimer_Elapsed);
                }

                trAliveTimer.Enabled = true;
                trAliveTimer.Start();

                TryAlive = true;
            }
            else
            {
                if (trAliveTimer != null)
                    trAliveTimer.Stop();
                trAliveTimer = null;
                TryAlive = false;
            }
        }


        /// <summary>
        /// posle L
        /// </summary>
        /// <returns>TRUE pokud prosel</returns>
        private bool SendL()
        {
            // This is the keep-alive probe "!L\n". It has no Connected check and no log. Its reply
            // gets the short TimeoutValLTransp deadline and is parsed, but no DataRead is raised
            // for it.
            try
            {
                const string dataT = "L";

                string dataS = "!" + dataT + dEnd;

                var stream = System.Text.Encoding.ASCII.GetBytes(dataS);
                StartSendingProc(dataT);
                streamInst.Write(stream, 0, stream.Length);

                ReadResponse(dataT);

                return true;

            }
            catch (IOException err)
            {
                SendingError(err);
                return false;
            }

        }

        /// <summary>
        /// Zavola se just v pripade aktualniho pohybu
        /// </summary>
        public void UpdatePosition() {

            // This sends a CurPosP query. The position is in RecBlock.ReceivedXYZ once DataRead
            // has fired for it.
            SendCurPosP();
        }

        /// <summary>
        /// Update pripojeni podle abychom sli
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Odeslani v promene
            // A link the socket reports down is closed, so the socket is released and
            // ClosingConnection is raised; Close sets Connected to false.
            if (!clientInst.Connected)
                Close();
            else
                Connected = clientInst.Connected;

            //Zda je se pocita o spojeni
            if (Connected)
                if (RecBlock.State != ReceiveBlock.RecState.Waiting)
                    SendL();    //Posledni povolene odeslani - aby se neblokoval prikaz
        }


        #endregion



        #region Reading Thread Control

        /// <summary>
        /// Zvolání události DataRead
        /// </summary>
        private void InvokeReceiveEvent() {

            //resici operace z threadu
            contextThread.Post(state => {

                // DataRead runs on the constructing thread, after the I/O or timer thread has left
                // its lock.
                DataReadHandler handler = DataRead;
                if (handler != null) {
                    //je zde naplnen - muze se zavolat
                    handler();
                }
            }, null);
        }

        /// <summary>
        /// Precte přijaté příkazy ve schránce
        /// </summary>
        /// <returns>Přijaté data</returns>
        public string Read() {

            if (!Connected)
                return "";

            try {

                //aby bylo mozno pokracovat v praci
                RecBlock.ReceivedState = 0;
                // State stays Waiting until the parser or the timeout path replaces it. The
                // keep-alive tick checks it so that no L is written into a pending exchange.
                RecBlock.State = ReceiveBlock.RecState.Waiting;

                //pro kontrolu spojeni se zde ceka jina odpoved - zabraneni BeginRead
                if (SentData == "L")
                    nValidatedTransp = true;

                // A reply has a deadline only when GetTimeout is set. Without it, a reply that
                // never comes leaves State at Waiting and the keep-alive paused. The timer is set
                // under the lock under which a pending exchange's reply or timeout stops it, since
                // a command may be sent before the previous reply has come.
                lock (RecBlock.lockObj)
                if (GetTimeout) {

                    // The timer is created once and reused. Only its interval switches between the
                    // L deadline (TimeoutValLTransp, 2000 ms by default) and the command deadline
                    // (TimeoutVal, 25000 ms by default).
                    if (trReadTimeout == null) {
                        //nastavi timeout pro prijeti

                        if (SentData == "L")
                            trReadTimeout = new System.Timers.Timer(TimeoutValLTransp);
                        else
                            trReadTimeout = new System.Timers.Timer(TimeoutVal);

                        trReadTimeout.Elapsed += new ElapsedEventHandler(trReadTimeout_Elapsed);
                    } else {
                        if (SentData == "L")
                            trReadTimeout.Interval = TimeoutValLTransp;
                        else
                            trReadTimeout.Interval = TimeoutVal;
                    }

                    // System.Timers.Timer repeats by default, so both the callback and the timeout
                    // handler stop it.
                    trReadTimeout.Start();
                }

                // The keep-alive timer is paused for the whole exchange. Received restarts it
                // after a parsed reply when TryAlive is set. After a timeout it stays stopped.
                if (trAliveTimer != null)
                    trAliveTimer.Stop();

                // The read starts only after both timers are set, so even an instant reply finds
                // the reply timer armed and the keep-alive paused.
                //pro pripad, ze by byl kratky a nevznikla nejaka chyba - precita to i opozdene
                RecBlock.asyncResult = streamInst.BeginRead(
                    RecBlock.ReadBuffer,0 ,RecBlock.ReadBuffer.Length
                    , new AsyncCallback(ReadCallback), null );

                // The returned string is always empty. The reply arrives asynchronously through
                // RecBlock and the DataRead event, after Read has returned.
                return String.Empty;

            } catch (SocketException err) {

                ErrorShow("Error during sending: " + err.Message);
                Close();
                return String.Empty;
            }

        }

        /// <summary>
        /// Pokud vyprsel casovac na nacteni
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trReadTimeout_Elapsed(object sender, ElapsedEventArgs e) {

            //vezmu si logicky zamek na ReceiveData; aby se neposouvalo z jineho toku
            lock (RecBlock.lockObj) {
                //pokud se nepreslo
                if (RecBlock.ReceivedState == 0) {
                    // This is the timed-out path, taken only when ReadCallback has not already
                    // claimed the reply. Close runs first, so Connected is false and
                    // ClosingConnection is posted before DataRead. The DataRead handler then sees
                    // Timeout, or Disconnect for L.
                    Close();

                    RecBlock.ReceiveLength = 0;
                    RecBlock.ReceiveData = string.Empty;

                    //predtim nez se rozhoupe testovani pro aktualni odpoved
                    RecBlock.ReceivedState = 2;

                    trReadTimeout.Stop();   //dame to stop

                    ErrorShow("Timeout");
                    Received(1);
                }
            }//pusti zamek a uvolni
        }


        /// <summary>
        /// Načtení přijaté zprávy v bufferu
        /// </summary>
        /// <param name="ar">Prijate data streamem</param>
        private void ReadCallback(IAsyncResult ar)
        {

            //vezmu si logicky zamek na ReceiveData; aby se neposouvalo z jineho toku
            lock (RecBlock.lockObj)
            {

                //je prijata plnohodnotna odpoved a jeste se nepresouva do dalsi odpovedi
                if (ar.IsCompleted && RecBlock.ReceivedState == 0)
                {

                    // This runs on an I/O thread under the same lock as the timeout handler. It
                    // does nothing once the timeout has claimed the exchange.
                    try
                    {
                        //Kontrola spojeni nesmi nacitat nova metoda ale z toku behem odesílání probiha regulerne
                        if(SentData != "L" && nValidatedTransp)
                        {
                            //R přece neprijde... zadost funkci pocka s odeslanim
                            //Tento krok se prečkß a spad· se na zaslanν prvnφ odpovφdi kterß probφhß
                            // The stale L completion leaves the reply timer and the exchange to
                            // the command's own read.
                            nValidatedTransp = false;
                            return;
                        }else if (streamInst != null)
                            //Delka odpovedi
                            RecBlock.ReceiveLength = streamInst.EndRead(ar);


                    }
                    catch (Exception err) when (err is IOException || err is ObjectDisposedException)
                    {
                        ErrorShow("Error during recieving: " + err.Message);
                        Close();
                    }

                    //pokud neprish6lo ani v r·mci timeoutu, tak se datumy a timers znuluji
                    if (trReadTimeout != null)
                        trReadTimeout.Stop();

                    //Načtení přijaté zprávy do ReceiveData
                    lock (RecBlock.ReadBuffer)
                    {
                        // Setting the state to 1 here turns any later tick of the still-repeating
                        // timeout timer into a no-op.
                        RecBlock.ReceivedState = 1;
                        RecBlock.ReceiveData = Encoding.ASCII.GetString(
                        RecBlock.ReadBuffer, 0, RecBlock.ReceiveLength);
                    }
                    //pokud neprosel dotaz na spojeni ale metoda nejede v cekani na kontrolu
                    if (SentData != "L" && nValidatedTransp)
                        nValidatedTransp = false;
                    else
                        Received(0);
                }

            }//pusti zamek a uvolni
        }

        /// <summary>
        /// Volána po zavolání trReadTimeout_Elapsed a ReadCallback
        /// </summary>
        /// <param name="callFrom">0-Z ReadCallback; 1-Z trReadTimeout_Elapsed</param>
        private void Received(int callFrom){

            // callFrom 0 is a completed read and 1 is a timeout. DataRead is raised for both, but
            // never for the keep-alive L.
            if (callFrom == 0) {

                //vyhod bile znaky
                RecBlock.ReceiveData = RecBlock.ReceiveData.TrimEnd(new char[] { });

                nValidatedTransp = false;   //pokud byla prijata tato cast tak je mozne znovu navazat dotaz Transparentni

                //Zpravu vypsat pokud se nejedna o test spojeni
                if (SentData == "L"){
                    // EndRead returns 0 bytes when the peer has closed its side. An empty answer
                    // to L is therefore treated as a dropped link: the connection is closed and
                    // nothing is parsed.
                    if (RecBlock.ReceiveData == ""){
                        Close();   //bylo zavolano - spojeni uz nebude nadale definovane
                        return;
                    }
                    }
                else
                    InfoShow("Recieved data:\n" + RecBlock.ReceiveData);

                //precte data
                RecBlock.State = ReceiveParser();

                //Obnovi flaše
                if (trAliveTimer != null && TryAlive){

                    //opetovne spusteni aktivniho testu
                    trAliveTimer.Start();
                }
            } else if (callFrom == 1) {
                //Na výběr je timeout a nebo prerušení spojení s následujícím uzavření spojení
                if (SentData == "L")
                    RecBlock.State = ReceiveBlock.RecState.Disconnect;
                else
                    RecBlock.State = ReceiveBlock.RecState.Timeout;
            }

            //Pokud v tomto vlaknu je delegate naplnen
            if(SentData != "L")
                InvokeReceiveEvent();
        }


        /// <summary>
        /// Rozparsuje přijatý kód a odešle informace
        /// </summary>
        /// <returns>Vraci o jaky stav se jedna</returns>
        private ReceiveBlock.RecState ReceiveParser() {

            string receiveString = RecBlock.ReceiveData;

            // Only the text after the last '<' counts. For example, "xx<Go" leaves "Go". A reply
            // with no '<' is rejected as [E1].
            int PosC = receiveString.LastIndexOf("<");
            if (PosC == -1) {
                ErrorShow("Bad answer recieved [E1]");

                return ReceiveBlock.RecState.ValError;
            }

            receiveString = receiveString.Substring(PosC + 1);

            // Validated becomes true for any reply containing '<', error replies included. Only a
            // reply whose name does not match SentData sets it back to false.
            Validated = true;


            //zda se jedna o zpravu chybe
            if (receiveString.StartsWith("E_")) {
                ErrorShow("Recieved error: " + receiveString);

                // Error replies have the form "E_" plus a number, so "<E_12" gives RecError 12 and
                // state Error. Convert.ToInt32 throws FormatException for a non-integer suffix,
                // and this method does not catch it.
                string num = receiveString.Replace("E_", "");
                RecBlock.RecError = Convert.ToInt32(num, CultureInfo.InvariantCulture);

                return ReceiveBlock.RecState.Error;
            }

            //Kontrola zprávy
            if (receiveString.StartsWith(SentData)) {

                // A position reply must hold the label and six values separated by single spaces.
                // For example, "CurPosP: 10 20 30 0 90 0" splits into 7 parts. An extra space adds
                // an empty part and fails the count check with [E2].
                if (SentData == "CurPosP" || SentData == "CurPosJ") {

                    // Six copies of the same separator split exactly as a single ' ' would.
                    char[] separators = { ' ', ' ', ' ', ' ', ' ', ' ' };
                    string[] valPos = receiveString.Split(separators);

                    if (valPos.Length == 7) {
                        if (valPos[0] == "CurPosP:") {
                            try {

                                // Values parse with the invariant culture, so the decimal point
                                // must be '.'. "12,5" fails with [E3], and a value beyond double
                                // range fails with [E4].
                                RecBlock.ReceivedXYZ = new RobCoord.XYZ(
                                    double.Parse(valPos[1], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[2], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[3], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[4], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[5], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[6], CultureInfo.InvariantCulture)
                                    );
                            } catch (FormatException) {
                                ErrorShow("Bad answer recieved [E3] - bad format of values");
                                return ReceiveBlock.RecState.ValError;
                            } catch (OverflowException) {
                                ErrorShow("Bad answer recieved [E4] - long values");
                                return ReceiveBlock.RecState.ValError;
                            }

                        } else if (valPos[0] == "CurPosJ:") {
                            try {

                                RecBlock.ReceivedJntAngl = new RobCoord.JntAngl(
                                    double.Parse(valPos[1], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[2], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[3], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[4], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[5], CultureInfo.InvariantCulture),
                                    double.Parse(valPos[6], CultureInfo.InvariantCulture)
                                    );
                            } catch (FormatException) {
                                ErrorShow("Bad answer recieved [E3] - bad format of values");
                                return ReceiveBlock.RecState.ValError;
                            } catch (OverflowException) {
                                ErrorShow("Bad answer recieved [E4] - long values");
                                return ReceiveBlock.RecState.ValError;
                            }
                        }

                    } else {
                        ErrorShow("Bad answer recieved [E2] - bad values");
                        return ReceiveBlock.RecState.ValError;
                    }

                } else if (SentData == "DI") {

                    string boolText = receiveString.Replace("DI:", "");
                    boolText = boolText.TrimStart(new char[] { });
                    try {
                        // Convert.ToBoolean accepts only "True" or "False" in any letter case. "1"
                        // or "0" fails with [E3].
                        RecBlock.RecBool = Convert.ToBoolean(boolText, CultureInfo.InvariantCulture);
                    } catch (FormatException) {
                        ErrorShow("Bad answer recieved [E3] - bad format of values");
                        return ReceiveBlock.RecState.ValError;
                    }

                } else if (SentData == "DOR") {

                    string boolText = receiveString.Replace("DOR:", "");
                    boolText = boolText.TrimStart(new char[] { });
                    try {
                        RecBlock.RecBool = Convert.ToBoolean(boolText, CultureInfo.InvariantCulture);
                    } catch (FormatException) {
                        ErrorShow("Bad answer recieved [E3] - bad format of values");
                        return ReceiveBlock.RecState.ValError;
                    }

                } else if (SentData == "GoM") {

                    string boolText = receiveString.Replace("GoM:", "");
                    boolText = boolText.TrimStart(new char[] { });
                    try {
                        RecBlock.RecBool = Convert.ToBoolean(boolText, CultureInfo.InvariantCulture);
                    } catch (FormatException) {
                        ErrorShow("Bad answer recieved [E3] - bad format of values");
                        return ReceiveBlock.RecState.ValError;
                    }

                } else if (SentData == "PullM") {

                    string boolText = receiveString.Replace("PullM:", "");
                    boolText = boolText.TrimStart(new char[] { });
                    try {
                        RecBlock.RecBool = Convert.ToBoolean(boolText, CultureInfo.InvariantCulture);
                    } catch (FormatException) {
                        ErrorShow("Bad answer recieved [E3] - bad format of values");
                        return ReceiveBlock.RecState.ValError;
                    }
                }

            } else {
                // A reply that does not begin with the name of the command last sent is not taken
                // as its answer.
                Validated = false;
                return ReceiveBlock.RecState.ValError;
            }

            // Commands not parsed above are accepted on the name match alone.
            return ReceiveBlock.RecState.ValOK;
        }
        #endregion


        #endregion


    }
}
