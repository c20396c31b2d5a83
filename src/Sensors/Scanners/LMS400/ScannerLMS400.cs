/*
 * Drives a distance scanner over a TCP socket with framed ASCII commands and parses its text
 * replies and binary scan frames. Received bytes collect in byteBuffer, ExtractMessages cuts
 * checksum-verified payloads into dataList, and ProcessMessages dispatches each one either to a
 * reply handler that updates InfoLMS and raises events, or to ParseMeasuredData, which fills
 * RawData. Filter and trigger requests are staged in InfoLMSDraft and copied into InfoLMS only
 * when the device acknowledges the write. Device errors, damaged frames and rejected arguments are
 * reported through OnException, not thrown. Many commands first send a SetAccessMode login, so the
 * order of sends matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ixvalin.Comm.Network;
using System.Diagnostics;
using Ixvalin.Mathematics;

namespace Sensors.Scanners.LMS400
{
    /// <summary>
    /// Holds one connection's protocol state; all parsing runs inside the socket's DataReceived
    /// callback, which changes InfoLMS, RawData and both buffers.
    /// </summary>
    public class ScannerLMS400 : Sensor, IScanner, ISensor
    {
        private const UInt32 RECEIVED_DATA_BUFFER_SIZE = 500;
        /// <summary>
        /// Every outgoing and incoming frame starts with four of these bytes; ExtractFirstMessage
        /// looks for four in a row.
        /// </summary>
        private const byte STX = 0x02;

        /// <summary>
        /// These access codes are appended to SetAccessMode commands by SelectUserLevel; the
        /// maintenance one is also embedded directly in the ConfigByFreq and ConfigByAng commands.
        /// </summary>
        private const String PASSWORD_AUTHORISED_CLIENT = "F4724744";
        private const String PASSWORD_MAINTENANCE_PERSONNEL = "B21ACE26";
        private const String PASSWORD_MACHINE_OPERATOR = "81BE23AA";
        private const String PASSWORD_SERVICE = "81BE23AA";
        #region Enumeration Members
        /// <summary>
        /// ConfigByAng sends this as two hex digits, so Medium goes out as "01".
        /// </summary>
        public enum ERoughFrequency : int
        {
            Fast = 0,
            Medium = 1,
            Slow = 2
        };

        /// <summary>
        /// ConfigByFreq sends this as two hex digits, e.g. Fine as "02".
        /// </summary>
        public enum ERoughAngularValue : int
        {
            Coarse = 0,
            Medium = 1,
            Fine = 2
        };

        /// <summary>
        /// The values are the bits of the FLsel word; the Enable and Disable methods add them up,
        /// so median plus range gives 5.
        /// </summary>
        public enum EFilters : int
        {
            NoFilter = 0,
            MedianFilter = 1,
            EdgeFilter = 2,
            RangeFilter = 4,
            MeanFilter = 8
        }

        /// <summary>
        /// Synchronize sends this as two hex digits and sends a phase offset only for values above
        /// NoSync.
        /// </summary>
        public enum ESyncMode : int
        {
            NoSync = 0,
            Master = 1,
            Slave = 2
        }

        /// <summary>
        /// SelectTrigger puts these into the IOgcfg command as two hex digits, e.g. SoftwareTrigger
        /// as "04".
        /// </summary>
        public enum ETriggerSource : int
        {
            DigitalInput1 = 0x00,
            DigitalInput3 = 0x02,
            SoftwareTrigger = 0x04,
            CANBUS = 0x05,
            Input1and3 = 0x06,
            Input1or3 = 0x07,
            TestTrigger = 0x08,
            Master = 0x09,
            None = 0x0F
        }

        /// <summary>
        /// Levels 0 to 4 match the two-digit codes in GetAccessMode replies and SetAccessMode
        /// commands. Unknown is the start value; as 255 it compares above every real level, so the
        /// "below AuthorisedClient" checks in ConfigByFreqAndAng and Synchronize skip the login
        /// while the level is still unknown.
        /// </summary>
        public enum EUserLevel : int
        {
            Unknown = 255,
            NobodyLoggedIn = 0,
            MachineOperator = 1,
            MaintenancePersonnel = 2,
            AuthorisedClient = 3,
            Service = 4
        }

        /// <summary>
        /// Sent as two hex digits when measuring starts (DistanceOnly as "21") and compared with
        /// the first UInt16 of each binary frame to pick the point layout.
        /// </summary>
        public enum EMeasuredData : int
        {
            Unknown = 255,
            DistAndRemis = 0x20,
            DistanceOnly = 0x21,
            RemissionOnly = 0x22
        }
        #endregion Enumeration Members
        #region Internal Class Members
        /// <summary>
        /// Mirrors the four bits of the FLsel word.
        /// </summary>
        public class FiltersInformation
        {
            public bool MedianFilterEnabled = false;
            public bool EdgeFilterEnabled = false;
            public bool RangeFilterEnabled = false;
            public bool MeanFilterEnabled = false;

            public FiltersInformation()
            {

            }

            public FiltersInformation Copy()
            {
                // All fields are bools, so the shallow clone is fully independent; the filter
                // methods rely on this to stage a change without touching InfoLMS.
                return (FiltersInformation)MemberwiseClone();
            }
        }

        /// <summary>
        /// One instance (InfoLMS) holds state confirmed by the device, the other (InfoLMSDraft)
        /// holds requested filter and trigger settings until they are acknowledged.
        /// </summary>
        public class SensorInformation
        {
            public EUserLevel UserLevel = EUserLevel.Unknown;

            public ETriggerSource StartTrigger = ETriggerSource.None;
            public ETriggerSource StopTrigger = ETriggerSource.None;

            public String Name = "Unknown";
            public String FirmwareVersion = "Unknown";
            public String FirmwareDate = "Unknown";

            /// <summary>
            /// Stays 0 until a configuration reply or the first scan frame fills it;
            /// ParseMeasuredData refreshes frequency and resolution from frames while frequency is
            /// below 270 or resolution below 0.1.
            /// </summary>
            public float ScanningFrequency = 0;
            public float AngularResolution = 0;
            public byte ValueQuality = 0;

            public FiltersInformation Filters = new FiltersInformation();

            public SensorInformation()
            {

            }

        }

        /// <summary>
        /// Angle is in ten-thousandths of a degree, the unit GetXYZData converts from; Distance and
        /// Remission are copied from the frame unchanged.
        /// </summary>
        public class RawPoint
        {
            public Int32 Angle = 0;
            public UInt16 Distance = 0;
            public Byte Remission = 0;

            public RawPoint(Int32 aAngle, UInt16 aDistance, Byte aRemission)
            {
                Angle = aAngle;
                Distance = aDistance;
                Remission = aRemission;
            }

            public RawPoint()
            {
                Angle = 0;
                Distance = 0;
                Remission = 0;
            }

            public RawPoint(RawPoint point)
            {
                this.Angle = point.Angle;
                this.Distance = point.Distance;
                this.Remission = point.Remission;
            }
        }
        /// <summary>
        /// Reused across frames: ParseMeasuredData overwrites the points in place as long as the
        /// point count stays the same.
        /// </summary>
        public class RawDataSet
        {
            public EMeasuredData TypeOfData = EMeasuredData.Unknown;
            public float ScanFrequency = 0;
                         
            public List<RawPoint> RawPoints = new List<RawPoint>();
            public RawDataSet()
            {

            }

            public RawDataSet(RawDataSet set)
            {
                // The list is new but holds the same RawPoint objects, so a frame parsed later
                // changes the points seen through this copy.
                this.RawPoints = new List<RawPoint>(set.RawPoints);
                this.ScanFrequency = set.ScanFrequency;
                this.TypeOfData = set.TypeOfData;
            }
        }

        public class XYZDataSet
        {
            public EMeasuredData TypeOfData = EMeasuredData.Unknown;
            public float ScanFrequency = 0;
                                        
            /// <summary>
            /// One entry per raw point, with Float3.Zero where the distance was 500 or less, so
            /// indices line up with RawPoints.
            /// </summary>
            public List<Float3> XYZPoints = new List<Float3>();
            public XYZDataSet()
            {

            }

            public XYZDataSet(XYZDataSet set)
            {
                this.XYZPoints = new List<Float3>(set.XYZPoints);
                this.TypeOfData = set.TypeOfData;
                this.ScanFrequency = set.ScanFrequency;
            }

        }
        #endregion Class Members


        /// <summary>
        /// Received bytes not yet cut into frames; a frame split across two DataReceived calls
        /// waits here until its last byte arrives.
        /// </summary>
        private List<byte> byteBuffer = new List<byte>();
        /// <summary>
        /// Checksum-verified payloads, oldest first, consumed from the front by
        /// ProcessFirstMessage.
        /// </summary>
        private List<byte[]> dataList = new List<byte[]>();

        /// <summary>
        /// Latest decoded scan; read it through XYZData or copy it before the next frame rewrites
        /// it.
        /// </summary>
        public RawDataSet RawData = new RawDataSet();
        /// <summary>
        /// Confirmed state, changed only by device replies and scan frames; Params hands out this
        /// same object.
        /// </summary>
        public SensorInformation InfoLMS = new SensorInformation();
        /// <summary>
        /// Staging area for filter and trigger settings, copied into InfoLMS when the FLsel or
        /// IOgcfg write is acknowledged.
        /// </summary>
        private SensorInformation InfoLMSDraft = new SensorInformation();

        #region Events
        public delegate void ChangedEventHandler(object sender, EventArgs e);
        public event ChangedEventHandler OnConnected;
        public event ChangedEventHandler OnClosed;
        public event ChangedEventHandler OnMeasureStart;
        public event ChangedEventHandler OnMeasured;
        public event ChangedEventHandler OnMeasureStop;
        public event ParametersEventHandler OnParametersChanged;
        public event ChangedEventHandler OnParametersSaved;
        public event ChangedEventHandler OnFilterChanged;
        public event ChangedEventHandler OnSynchronizingChanged;
        /// <summary>
        /// Carries device error replies, damaged frames, rejected arguments and sends attempted
        /// while disconnected; none of these reach the caller as exceptions.
        /// </summary>
        public event ExceptionEventHandler OnException;

        public class ExceptionEventArgs : EventArgs
        {
            public ExceptionEventArgs(Exception e)
            {
                Exception = e;
                // Stamped with local time when the args are built, which is when the fault was
                // seen.
                Time = DateTime.Now;
            }
            public Exception Exception { get; private set; }
            public DateTime Time { get; private set; }
        }

        public class ParametersEventArgs : EventArgs
        {
            public ParametersEventArgs(float scanfreq, float angres, byte qual)
            {
                ScanningFrequency = scanfreq;
                AngularResolution = angres;
                ValueQuality = qual;
                Time = DateTime.Now;
            }
            public float ScanningFrequency { get; private set; }
            public float AngularResolution { get; private set; }
            public byte ValueQuality { get; private set; }
            public DateTime Time { get; private set; }
        }

        public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);
        public delegate void ParametersEventHandler(object sender, ParametersEventArgs e);

        /// <summary>
        /// words[2] is the two-digit level code of a GetAccessMode answer, e.g. "03" sets
        /// AuthorisedClient; an unknown code leaves UserLevel unchanged.
        /// </summary>
        private void HandleGetAccessMode(String[] words)
        {
            String level = words[2];
            switch (level)
            {
                case "00":
                    InfoLMS.UserLevel = EUserLevel.NobodyLoggedIn;
                    Debug.WriteLine("Actual user level: nobody logged in");
                    break;
                case "01":
                    InfoLMS.UserLevel = EUserLevel.MachineOperator;
                    Debug.WriteLine("Actual user level: machine operator");
                    break;
                case "02":
                    InfoLMS.UserLevel = EUserLevel.MaintenancePersonnel;
                    Debug.WriteLine("Actual user level: maintenance personnel");
                    break;
                case "03":
                    InfoLMS.UserLevel = EUserLevel.AuthorisedClient;
                    Debug.WriteLine("Actual user level: authorised client");
                    break;
                case "04":
                    InfoLMS.UserLevel = EUserLevel.Service;
                    Debug.WriteLine("Actual user level: service");
                    break;
                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Device returned unknown user level.")));
                    Debug.WriteLine("Unknown user level received.");
                    break;
            }
        }

        private void HandleSetAccessMode(String[] words)
        {
            switch(words[2])
            {
                // A "01" result means the login was accepted.
                case "01":
                    Debug.WriteLine("User level changed successfuly.");
                    // Re-reads the level so InfoLMS.UserLevel follows what the device reports
                    // rather than what was requested.
                    SendData("sMN GetAccessMode");
                
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Error while changing user level.\nError code: " + words[2])));
                    Debug.WriteLine("Error while changing user level.\nError code: " + words[2]);
                    break;
            }
        }

        /// <summary>
        /// words[2] is an eight-digit result code; only all zeros counts as success and raises
        /// OnMeasureStart.
        /// </summary>
        private void HandleStartMeas(String[] words)
        {
            switch(words[2])
            {
                case "00000000":
                    OnMeasureStart?.Invoke(this, EventArgs.Empty);
                    Debug.WriteLine("Succesfully started continuous measuring.");
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unable to start continuous measuring.\nError code: " + words[2])));
                    Debug.WriteLine("Unable to start continuous measuring.\nError code: " + words[2]);
                    break;
            }
        }

        private void HandleStopMeas(String[] words)
        {
            switch(words[2])
            {
                case "00000000":
                    OnMeasureStop?.Invoke(this, EventArgs.Empty);
                    Debug.WriteLine("Succesfully stopped continuous measuring.");
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unable to stop continuous measuring.\nError code: " + words[2])));
                    Debug.WriteLine("Unable to stop continuous measuring.\nError code: " + words[2]);
                    break;
            }
        }

        /// <summary>
        /// Shared by the three scan-configuration answers. On success words[3] and words[4] are
        /// frequency and resolution as eight-hex-digit IEEE floats, words[5] the quality as a hex
        /// byte, and OnParametersChanged reports the new values.
        /// </summary>
        private void HandleSetScanConfig(String[] words)
        {
            if (words[2] == "00000000")
            {
                InfoLMS.ScanningFrequency = HEX2float(words[3]);
                InfoLMS.AngularResolution = HEX2float(words[4]);
                InfoLMS.ValueQuality = (Byte.Parse(words[5], System.Globalization.NumberStyles.AllowHexSpecifier));

                OnParametersChanged?.Invoke(this, new ParametersEventArgs(InfoLMS.ScanningFrequency, InfoLMS.AngularResolution, InfoLMS.ValueQuality));

                Debug.WriteLine("Successfuly configured scanning frequency and angular resolution.");
                Debug.WriteLine("Frequency: " + InfoLMS.ScanningFrequency.ToString() + " AngularResolution: " + InfoLMS.AngularResolution.ToString() + " Quality: " + InfoLMS.ValueQuality.ToString());

            }
            else
                if (words[2].Substring(4, 4) == "CE07")
                {
                    // Characters 4 to 7 of a non-zero result code are matched to pick this message
                    // over the general one below.
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unreachable scanning frequency and angular resolution.\nRefer to possible combinations of frequency and resolution in operating instructions.")));
                    Debug.WriteLine("Unreachable scanning frequency and angular resolution.\nRefer to possible combinations of frequency and resolution in operating instructions.");
                }
                else
                {
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Error while configuring scanning frequency and angular resolution.\nError code: " + words[2])));
                    Debug.WriteLine("Error while configuring scanning frequency and angular resolution.\nError code: " + words[2]);
                }
        }

        /// <summary>
        /// Only logs success; OnParametersSaved is raised from the sMA acknowledgement instead.
        /// </summary>
        private void HandleWriteToEEPROM(String[] words)
        {
            switch(words[2])
            {
                case "00000000":
                    Debug.WriteLine("Succesfully saved to EEPROM.");
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unable to save to EEPROM.\nError code: " + words[2])));
                    Debug.WriteLine("Unable to save to EEPROM.\nError code: " + words[2]);
                    break;
            }
        }

        private void HandleReset(String[] words)
        {
            switch(words[2])
            {
                case "00000000":
                    Debug.WriteLine("Succesfully RESET.");
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unable to RESET.\nError code: " + words[2])));
                    Debug.WriteLine("Unable to RESET.\nError code: " + words[2]);
                    break;
            }
        }

        /// <summary>
        /// A "01" result means the device left configuration and logged the user off.
        /// </summary>
        private void HandleRun(String[] words)
        {
            switch(words[2])
            {
                case "01":
                    Debug.WriteLine("Configuration terminated, user logged off.");
                    break;

                default:
                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Configuration terminated, but user NOT logged off.\nError code: " + words[2])));
                    Debug.WriteLine("Configuration terminated, but user NOT logged off.\nError code: " + words[2]);
                    break;
            }
        }

        /// <summary>
        /// Success is only logged; scans then arrive as binary frames handled by ParseMeasuredData.
        /// </summary>
        private void HandleTrigMeas(String[] words)
	    {
		    switch(words[2])
		    {
			    case "00000000":
				    Debug.WriteLine("Succesfully started triggered measuring.");
				    break;
	
			    default:
				    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unable to start triggered measuring.\nError code: " + words[2])));
				    Debug.WriteLine("Unable to start triggered measuring.\nError code: " + words[2]);
				    break;
		    }
	    }

        /// <summary>
        /// words[3] is the device name; in words[5] the text before the first '-' becomes the
        /// firmware version and the text after it, up to any next '-', the firmware date.
        /// </summary>
        private void HandleDeviceIdent(String[] words)
        {
            InfoLMS.Name = words[3];
            
            String[] version = words[5].Split(new Char[]{'-'});

            InfoLMS.FirmwareVersion = version[0];
            InfoLMS.FirmwareDate = version[1];

            Debug.WriteLine("Name of device: " + InfoLMS.Name);
            Debug.WriteLine("Firmware: " + InfoLMS.FirmwareVersion + " (" + InfoLMS.FirmwareDate + ")");
        }

        /// <summary>
        /// Handles the oldest queued payload and returns false only when the queue is empty. The
        /// payload is dequeued at the end, even after a reported error or a damaged data frame, so
        /// one bad message cannot stall the queue. A handler that throws skips the dequeue here;
        /// ProcessMessages then dequeues it.
        /// </summary>
        private bool ProcessFirstMessage()
        {
            // An empty queue ends the loop in ProcessMessages.
            if (this.dataList.Count <= 0)
                return false;

            // Text replies start with 's' (0x73); anything else, including an empty payload, is
            // treated as a binary scan frame.
            if (this.dataList[0].Length > 0 && this.dataList[0][0] == 0x73)
            {
                String ASCIImessage = (System.Text.Encoding.ASCII.GetString(this.dataList[0]));

                // Splitting on single spaces keeps each word in its position, so the handlers
                // index words[2] and onward directly.
                String[] confirmationWords = ASCIImessage.Split(new Char[]{' '});

                switch (confirmationWords[0])
                {
                    // sAN answers carry a result code and are passed to the Handle methods.
                    case "sAN":
                        switch(confirmationWords[1])
                        {
                            case "SetAccessMode":
                                HandleSetAccessMode(confirmationWords);
                                break;

                            case "GetAccessMode":
                                HandleGetAccessMode(confirmationWords);
                                break;

                            case "mSCsetscanconfig":
                                HandleSetScanConfig(confirmationWords);
                                break;

                            case "mSCconfigbyfreq":
                                HandleSetScanConfig(confirmationWords);
                                break;

                            case "mSCconfigbyang":
                                HandleSetScanConfig(confirmationWords);
                                break;

                            case "mEEwriteall":
                                HandleWriteToEEPROM(confirmationWords);
                                break;

                            case "mDCreset":
                                HandleReset(confirmationWords);
                                break;

                            case "Run":
                                // Queued before the result is checked, so the level is re-read
                                // whether or not logoff succeeded.
                                SendData("sMN GetAccessMode");
                                HandleRun(confirmationWords);
                                break;

                            case "mLRstopdata":
                                HandleStopMeas(confirmationWords);
                                break;
    	
		                    case "mLRreqdata":
			                    HandleStartMeas(confirmationWords);
			                    break;

                            case "mLRreqtrigdata":
			                    HandleTrigMeas(confirmationWords);
			                    break;

	                        default:
                                    Debug.WriteLine("Unknown confirmation: " + ASCIImessage);		

                                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown confirmation: " + ASCIImessage)));		                        
                            break;
                        }
                        break;

                    // sMA acknowledges that a method call was accepted; most cases only log.
                    case"sMA":

	                    switch(confirmationWords[1])
	                    {		
		                    case "mSCsetscanconfig":
			                    Debug.WriteLine("Confirmation of the “Config by Freq and Angular Res” request.");
			                    break;
		
		                    case "mSCconfigbyfreq":
			                    Debug.WriteLine("Confirmation of the “Config by Freq” request.");
			                    break;
	
		                    case "mSCconfigbyang":
			                    Debug.WriteLine("Confirmation of the “Config by Angle” request.");
			                    break;
	
		                    case "SetAccessMode":
			                    Debug.WriteLine("Confirmation of the “Set access mode” request.");
			                    break;
	
		                    case "GetAccessMode":
			                    Debug.WriteLine("Confirmation of the “Get access mode” request.");
			                    break;
	
		                    case "mEEwriteall":
			                    Debug.WriteLine("Confirmation of the “Write parameters to EEPROM” request.");
			                    // Raised on the acknowledgement; the write result itself is
			                    // checked when the sAN mEEwriteall answer arrives.
			                    OnParametersSaved?.Invoke(this, EventArgs.Empty);
			                    break;
	
		                    case "mDCreset":
			                    Debug.WriteLine("Confirmation of the “Reset” request.");
			                    // The device is resetting, so the local socket is closed on this
			                    // acknowledgement.
			                    Close();
			                    break;
	
		                    case "Run":
			                    Debug.WriteLine("Confirmation of the “Run” request.");
			                    break;

		                    case "mLRstopdata":
			                    Debug.WriteLine("Confirmation of the “Stop continuous measure” request.");
			                    break;
	
		                    case "mLRreqdata":
			                    Debug.WriteLine("Confirmation of the “Start continuous measure” request.");
			                    break;
	
		                    case "mLRreqtrigdata":
			                    Debug.WriteLine("Confirmation of the “Start triggered measure” request.");
			                    break;

	                        default:
                                    Debug.WriteLine("Unknown confirmation: " + ASCIImessage);

                                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown confirmation: " + ASCIImessage)));                                            
                            break;
	                    }
                    
                    break;

                    // sFA is an error reply whose second word is the error code; FFC8 and FFC9
                    // both report a too-low user level.
                    case "sFA":
                        switch (confirmationWords[1])
                        {
                            case "FF79":
                                Debug.WriteLine("Unknown name of procedure or parameter.");

                                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown name of procedure or parameter.")));
                                break;

                            case "FFC8":
                                Debug.WriteLine("User level too low.");

                                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("User level too low.")));
                                break;

                            case "FFC9":
                                Debug.WriteLine("User level too low.");

                                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("User level too low.")));
                                break;

                            default:
                                 Debug.WriteLine("General syntax error in command.");

                                 OnException?.Invoke(this, new ExceptionEventArgs(new Exception("General syntax error in command sent to device.")));
                            break;
                        }
                    break;

                    // sWA acknowledges a parameter write.
                    case "sWA":
                       
                            switch(confirmationWords[1])
                            {		
                                case "FLsel":
                                    // Assigns the draft's object, so both fields share it
                                    // afterwards; each filter method replaces the draft with a
                                    // fresh Copy before editing, so the confirmed state is not
                                    // changed ahead of the next acknowledgement.
                                    InfoLMS.Filters = InfoLMSDraft.Filters;
                                    Debug.WriteLine("Confirmation of the “EnableFilter” request. Mean:" + InfoLMS.Filters.MeanFilterEnabled.ToString()+" Edge:" + InfoLMS.Filters.EdgeFilterEnabled.ToString()+ " Range:" + InfoLMS.Filters.RangeFilterEnabled.ToString()+ " Median:" + InfoLMS.Filters.MedianFilterEnabled.ToString()); 
                                    OnFilterChanged?.Invoke(this, EventArgs.Empty);
                                    break;
		
                                case "FLmed":
                                    Debug.WriteLine("Confirmation of the “Median filter setup” request.");
                                    break;
	
                                case "FLmean":
                                    Debug.WriteLine("Confirmation of the “Mean filter setup” request.");
                                    break;
	
                                case "FLrang":
                                    Debug.WriteLine("Confirmation of the “Range filter setup” request.");
                                    break;
	
                                case "SYtype":
                                    Debug.WriteLine("Confirmation of the “Select Synchronization” request.");
                                    OnSynchronizingChanged?.Invoke(this,EventArgs.Empty);
                                    break;
	
                                case "SYphas":
                                    Debug.WriteLine("Confirmation of the “Determine phase” request.");
                                    break;

                                case "LocationName":
                                    Debug.WriteLine("Name Changed.");
                                    // Re-reads identity so InfoLMS.Name picks up the new name.
                                    SendData("sRN DeviceIdent");
                                    break;

                                case "IOgcfg":
                                    Debug.WriteLine("Confirmation of the “Trigger settings” request.");
                                    // Applies the triggers requested by SelectTrigger only now
                                    // that the write is confirmed.
                                    InfoLMS.StartTrigger = InfoLMSDraft.StartTrigger;
                                    InfoLMS.StopTrigger = InfoLMSDraft.StopTrigger;
                                    break;
                                    
                                case "LRscnt":
                                    Debug.WriteLine("Confirmation of the “Output number of scans” request.");
                                    break;

                            default:
                                    Debug.WriteLine("Unknown response: " + ASCIImessage);

                                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown response: " + ASCIImessage)));
                            break;
                        }
                    break;
                    // sRA answers a read request; only DeviceIdent is handled.
                    case "sRA":
                        switch(confirmationWords[1])
                        {
                            case "DeviceIdent":
                                HandleDeviceIdent(confirmationWords);
                                break;

                             default:
                                    Debug.WriteLine("Unknown response: " + ASCIImessage);

                                    OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown response: " + ASCIImessage)));
                            break; 
                        }
                        break;
                    default:
                        Debug.WriteLine("Unknown response: " + ASCIImessage);

                        OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Unknown response: " + ASCIImessage)));
                    break;
                }
            }
            else
                ParseMeasuredData();
            
            // This is the only dequeue on the normal path, after the payload was handled or
            // rejected.
            this.dataList.RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Decodes dataList[0] in place: a 20-byte header read with BitConverter in the machine's
        /// byte order, then per-point data. Type sits at offset 0, start angle (Int32) at 4,
        /// angular step at 8, point count at 10 and scan frequency at 12.
        /// </summary>
        private void ParseMeasuredData()
        {
            // The header reads reach offset 13, so shorter frames are rejected before any field is
            // read.
            if (this.dataList[0].Length < 20)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Damaged data frame received!")));
                Debug.WriteLine("DBG: Damaged frame received!");
                return;
            }

            EMeasuredData typeOfData = (EMeasuredData)BitConverter.ToUInt16(this.dataList[0], 0);

            UInt16 valueCount = BitConverter.ToUInt16(this.dataList[0], 10);

            // Bytes needed for the stated count: 2 per point from offset 20 for distances only, 1
            // per point from offset 22 for remissions only, 3 per point from 20 for both and for
            // any other type value. With 100 points that gives 220, 122 and 320.
            int requiredLength;
            if (typeOfData == EMeasuredData.RemissionOnly)
                requiredLength = 22 + valueCount;
            else if (typeOfData == EMeasuredData.DistanceOnly)
                requiredLength = 20 + (valueCount * 2);
            else
                requiredLength = 20 + (valueCount * 3);

            // Guards the indexing in the loop below so a truncated frame cannot be read past its
            // end.
            if (this.dataList[0].Length < requiredLength)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Damaged data frame received!")));
                Debug.WriteLine("DBG: Damaged frame received!");
                return;
            }

            RawData.TypeOfData = typeOfData;

            Int32 startingAngle = BitConverter.ToInt32(this.dataList[0], 4);

            int angularDistanceBetweenNearestPoints = BitConverter.ToUInt16(this.dataList[0], 8);

            RawData.ScanFrequency = BitConverter.ToUInt16(this.dataList[0], 12);

            // Zero start values are filled from the first frame; later frames refresh them only
            // while frequency stays below 270 or resolution below 0.1. A step of 2500 gives a
            // resolution of 0.25.
            if((this.InfoLMS.ScanningFrequency < 270.0f) || (this.InfoLMS.AngularResolution < 0.1f))
            {
                InfoLMS.ScanningFrequency = RawData.ScanFrequency;
                InfoLMS.AngularResolution = ((float)angularDistanceBetweenNearestPoints / 10000.0f);

                OnParametersChanged?.Invoke(this, new ParametersEventArgs(InfoLMS.ScanningFrequency, InfoLMS.AngularResolution, InfoLMS.ValueQuality));
            }

            // Points are reallocated only when the count changes; otherwise the existing objects
            // are overwritten.
            if (RawData.RawPoints.Count != valueCount)
            {
                RawData.RawPoints.Clear();

                for (Int32 i = 0; i < valueCount; ++i)
                    RawData.RawPoints.Add(new RawPoint());
            }

            for (Int32 i = 0; i < valueCount; ++i)
            {
                // A start of 550000 and a step of 1000 give point 3 the angle 553000, i.e. 55.3
                // degrees.
                RawData.RawPoints[i].Angle = startingAngle + (i * angularDistanceBetweenNearestPoints);

                if (RawData.TypeOfData == EMeasuredData.RemissionOnly)
                {
                    RawData.RawPoints[i].Distance = 0;
                    RawData.RawPoints[i].Remission = this.dataList[0][22 + i];
                }
                else
                    if (RawData.TypeOfData == EMeasuredData.DistanceOnly)
                    {
                        RawData.RawPoints[i].Distance = BitConverter.ToUInt16(this.dataList[0], 20 + (i * 2));
                        RawData.RawPoints[i].Remission = 0;
                    }
                    else
                    {
                        // Point i occupies bytes 20+3i to 22+3i, a two-byte distance then a
                        // remission byte; for i = 99 that ends at byte 319.
                        RawData.RawPoints[i].Distance = BitConverter.ToUInt16(this.dataList[0], 20 + (i * 3));
                        RawData.RawPoints[i].Remission = this.dataList[0][22 + (i * 3)];
                    }
            }

            // XYZData builds a fresh XYZDataSet from RawData on each read; it is passed to
            // OnSensorMeasured before OnMeasured fires.
            OnSensorMeasured(XYZData);

            OnMeasured?.Invoke(this, EventArgs.Empty);
        }

        private void ProcessMessages()
        {
            // A handler that throws (a reply with fewer words than it reads, an identity without
            // '-') leaves its payload at the front. It is reported and removed here, so it is not
            // handled again and the payloads behind it are.
            while (true)
            {
                try
                {
                    while (ProcessFirstMessage()) ;
                    // Reached only when ProcessFirstMessage has emptied the queue.
                    return;
                }
                catch (Exception e)
                {
                    this.dataList.RemoveAt(0);
                    OnException?.Invoke(this, new ExceptionEventArgs(e));
                }
            }
        }
        //probehla komunikace, prisel dotaz na zpracovani dat
        private void port_DataReceived(object sender, byte[] data)
        {
            // Appended before extraction so a frame completed by this chunk can be cut out now.
            this.byteBuffer.AddRange(data);

            // All complete frames are extracted before any is processed, and payloads are then
            // handled in arrival order.
            ExtractMessages();
            ProcessMessages();
        }

        /// <summary>
        /// Socket errors are only reported; the buffers are left as they are.
        /// </summary>
        private void port_DataError(object sender, Ixvalin.Comm.PortError err)
        {
            OnException?.Invoke(this, new ExceptionEventArgs(new Exception(err.ToString())));
        }

        /// <summary>
        /// Returns true when it consumed bytes for a good or damaged frame and false when no
        /// complete frame is available yet, so ExtractMessages loops until only a partial frame or
        /// no frame remains.
        /// </summary>
        private bool ExtractFirstMessage()
        {
            int position = 0;
            int stxCounter = 0;

            // Counts consecutive STX bytes; any other byte restarts the count.
            for (Int32 i = 0; i < byteBuffer.Count; i++)
            {
                if (byteBuffer[i] == STX)
                    stxCounter++;
                else
                    stxCounter = 0;

                // position now points just past the fourth STX, at the first length byte.
                if (stxCounter >= 4)
                {
                    position = i + 1;
                    break;
                }
            }

            // position is at least 4 once a run is found, so 0 means no complete STX run yet.
            if (position == 0)
                return false;

            // Waits until all four length bytes have arrived.
            if (position + 4 > byteBuffer.Count)
                return false;

            // The length is big-endian: bytes 00 00 01 2C give 300.
            Int32 messageSize = byteBuffer[position++] << 24;
            messageSize += byteBuffer[position++] << 16;
            messageSize += byteBuffer[position++] << 8;
            messageSize += byteBuffer[position++];

            // A set top bit makes the length negative; the four STX and four length bytes are
            // dropped and true is returned so the rest of the buffer is scanned again.
            if (messageSize < 0)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Damaged data frame received!")));
                Debug.WriteLine("DBG: Damaged frame received!");
                byteBuffer.RemoveRange(position - 8, 8);
                return true;
            }

            // Needs the payload plus one checksum byte; the long cast keeps a very large length
            // from overflowing the sum.
            if ((long)position + messageSize + 1 > byteBuffer.Count)
                return false;
            
            Byte[] rawPacket = new Byte[messageSize];

            byteBuffer.CopyTo(position, rawPacket, 0, messageSize);

            // The checksum byte follows the payload; a mismatch drops the frame and reports it.
            if (byteBuffer[position + messageSize] == ComputeCRC(rawPacket))
                dataList.Add(rawPacket);
            else
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Damaged data frame received!")));
                Debug.WriteLine("DBG: Damaged frame received!");
            }

            // Removes 9 + messageSize bytes starting at the first STX: four STX, four length
            // bytes, the payload and the checksum, whether or not the checksum matched.
            byteBuffer.RemoveRange(position - 8, messageSize + 9);

            return true;
        }

        private void ExtractMessages()
        {
            while (ExtractFirstMessage()) ;
        }
        #endregion


        /// <summary>
        /// Replies fill InfoLMS.Name and UserLevel later; until they arrive both keep their
        /// defaults.
        /// </summary>
        private void Initialize()
        {
            SendData("sRN DeviceIdent");
            SendData("sMN GetAccessMode");
        }

        private TcpSoket port;


        /// <summary>
        /// Subscribes to the socket's events but does not connect; Open must be called.
        /// </summary>
        public ScannerLMS400(TcpSoket aport)
        {
            port = aport;
            port.DataReceived += port_DataReceived;
            port.ConnectedChanged += port_ConnectedChanged;
            port.DataError += port_DataError;

        }

        public void Dispose()
        {
            // The socket passed to the constructor is disposed together with the scanner.
            if (port != null)
                port.Dispose();
        }

        public void Open()
        {
            port.Open();
        }
        public void Close()
        {
            port.Close();
        }

        #region Methods
        /// <summary>
        /// On connect, Initialize queues the identity and access-level queries before OnConnected
        /// subscribers run.
        /// </summary>
        void port_ConnectedChanged(object sender)
        {
            if (port.Connected)
            {
                Initialize();
                OnConnected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends the level as two hex digits plus its access code, e.g. AuthorisedClient as "03";
        /// the answer goes through HandleSetAccessMode, which re-reads the level. NobodyLoggedIn
        /// and Unknown are refused through OnException without sending.
        /// </summary>
        private void SelectUserLevel(EUserLevel UserLevel)
        {
            switch(UserLevel)
            {
                case EUserLevel.AuthorisedClient:
                            SendData(("sMN SetAccessMode " + ((int)UserLevel).ToString("X2") + " " + PASSWORD_AUTHORISED_CLIENT));
                    break;

                case EUserLevel.MaintenancePersonnel:
                            SendData(("sMN SetAccessMode " + ((int)UserLevel).ToString("X2") + " " + PASSWORD_MAINTENANCE_PERSONNEL));
                    break;

                case EUserLevel.MachineOperator:
                            SendData(("sMN SetAccessMode " + ((int)UserLevel).ToString("X2") + " " + PASSWORD_MACHINE_OPERATOR));
                    break;

                case EUserLevel.Service:
                    SendData(("sMN SetAccessMode " + ((int)UserLevel).ToString("X2") + " " + PASSWORD_SERVICE));
                    break;

                default:
			        OnException?.Invoke(this, new ExceptionEventArgs(new Exception("This user level is not allowed to be set.")));
			        Debug.WriteLine("This user level is not allowed to be set.");
		            break;
            }
        }

        /// <summary>
        /// Frames the ASCII command as four STX, the length as four big-endian bytes, the text,
        /// then the XOR of the text bytes; "sMN Run" gets the length bytes 00 00 00 07. When
        /// disconnected the command is dropped and reported, not queued.
        /// </summary>
        private void SendData(String comm)
        {
            if (this.port.Connected)
            {
                List<Byte> rawPacket = new List<Byte>();

                rawPacket.Add(STX);
                rawPacket.Add(STX);
                rawPacket.Add(STX);
                rawPacket.Add(STX);

                // comm.Length equals the byte count because Encoding.ASCII writes one byte per
                // char.
                Byte[] messageSize = BitConverter.GetBytes(comm.Length);
                
                // GetBytes follows host order; reversing on little-endian hosts gives the
                // big-endian order that ExtractFirstMessage also reads.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(messageSize);
               
                rawPacket.AddRange(messageSize);

                rawPacket.AddRange(Encoding.ASCII.GetBytes(comm));

                rawPacket.Add(ComputeCRC(Encoding.ASCII.GetBytes(comm)));
                port.Write(rawPacket.ToArray());
            }
            else
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Device is not connected!")));
                Debug.WriteLine("DBG: Device is disconnected");
            }
        }

        /// <summary>
        /// DistAndRemis sends "sMN mLRreqdata 20"; the answer raises OnMeasureStart and scan frames
        /// then flow to ParseMeasuredData.
        /// </summary>
        public void StartMeas(EMeasuredData whatToMeasure = EMeasuredData.DistanceOnly)
        {
            SendData("sMN mLRreqdata "+((int)whatToMeasure).ToString("X2"));
            SendData("sMN GetAccessMode");
        }
        /// <summary>
        /// Uses whatever triggers are currently set; SingleMeas selects the software trigger first.
        /// </summary>
        public void TriggeredMeas(EMeasuredData whatToMeasure = EMeasuredData.DistanceOnly)
        {
            SendData("sMN mLRreqtrigdata "+((int)whatToMeasure).ToString("X2"));
        }
        public void SingleMeas(EMeasuredData whatToMeasure)
        {
            SingleMeas(whatToMeasure, 1);
        }
        public void SingleMeas(int count = 1)
        {
            SingleMeas(EMeasuredData.DistanceOnly, count);
        }
        /// <summary>
        /// Count must be 1 to 10. Sends the trigger selection, the triggered request and then the
        /// scan count in four hex digits (5 as "0005"), in that order.
        /// </summary>
        public void SingleMeas(EMeasuredData whatToMeasure, int count)
        {
            if (count < 1 || count > 10)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong number of scans. Permitted range is from 1 to 10.")));
                Debug.WriteLine("Wrong number of scans - min. 1 and max. 10");
                return;
            }
            SelectTrigger(ETriggerSource.SoftwareTrigger, ETriggerSource.SoftwareTrigger);
	        TriggeredMeas(whatToMeasure);
	        SendData("sWN LRscnt "+count.ToString("X4"));
        }

        public void StopMeas()
        {
            SendData("sMN mLRstopdata");
        }

        /// <summary>
        /// Checks frequency 200 to 500, resolution 0.1 to 1.0, start angle 55 to 125 and width up
        /// to 125 minus the start (70 for a start of 55); any failure is reported and nothing is
        /// sent.
        /// </summary>
        public void ConfigByFreqAndAng(int Frequency, float AngularResolution, float StartingAngle = 55.0f, float ScanWidth = 70.0f)
        {
            if (Frequency < 200 || Frequency > 500)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong frequency, must be 200 - 500 Hz")));
                Debug.WriteLine("Wrong frequency, must be 200 - 500 Hz");
                return;
            }
            if (AngularResolution < 0.1f || AngularResolution > 1.0f)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong angular resolution, must be 0.1 - 1")));
                Debug.WriteLine("Wrong angular resolution, must be 0.1 - 1");
                return;
            }
            if (StartingAngle < 55.0 || StartingAngle > 125.0)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong starting angle, must be 55 - 124")));
                Debug.WriteLine("Wrong starting angle, must be 55 - 124");
                return;
            }
            if (ScanWidth < 0.0f || ScanWidth > 125.0f - StartingAngle)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong ScanWidth, must be 0 - (124-StartingAngle)")));
                Debug.WriteLine("Wrong ScanWidth, must be 0 - (124-StartingAngle)");
                return;
            }

            // Logs in only if the known level is lower; Unknown (255) skips the login.
            if ((int) InfoLMS.UserLevel < (int)EUserLevel.AuthorisedClient)
                SelectUserLevel(EUserLevel.AuthorisedClient);

            // Invariant culture keeps '.' as the decimal point; 400, 0.25, 55 and 70 give "sMN
            // mSCsetscanconfig +400 +0.25 +55.0 +70.0". The answer is handled by
            // HandleSetScanConfig.
            SendData( 
                    "sMN mSCsetscanconfig +" + Frequency.ToString("D",System.Globalization.CultureInfo.InvariantCulture) + " +" + AngularResolution.ToString("N2",System.Globalization.CultureInfo.InvariantCulture) + " +" + StartingAngle.ToString("N1",System.Globalization.CultureInfo.InvariantCulture) + " +" + ScanWidth.ToString("N1",System.Globalization.CultureInfo.InvariantCulture));
            Debug.WriteLine("sMN mSCsetscanconfig +" + Frequency.ToString("D",System.Globalization.CultureInfo.InvariantCulture) + " +" + AngularResolution.ToString("N2",System.Globalization.CultureInfo.InvariantCulture) + " +" + StartingAngle.ToString("N1",System.Globalization.CultureInfo.InvariantCulture) + " +" + ScanWidth.ToString("N1",System.Globalization.CultureInfo.InvariantCulture));
    }

        /// <summary>
        /// Carries the maintenance level "02" and its code inside the command itself rather than a
        /// separate login; the rough resolution follows as two hex digits.
        /// </summary>
        public void ConfigByFreq(int Frequency, ERoughAngularValue AngularResolution, float StartingAngle = 55.0f, float ScanWidth = 70.0f)
        {
            if (Frequency < 200 || Frequency > 500)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong frequency, must be 200 - 500 Hz")));
                Debug.WriteLine("Wrong frequency, must be 200 - 500 Hz");
                return;
            }
            if (StartingAngle < 55.0 || StartingAngle > 125.0)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong starting angle, must be 55 - 124")));
                Debug.WriteLine("Wrong starting angle, must be 55 - 124");
                return;
            }
            if (ScanWidth < 0.0f || ScanWidth > 125.0f - StartingAngle)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong ScanWidth, must be 0 - (124-StartingAngle)")));
                Debug.WriteLine("Wrong ScanWidth, must be 0 - (124-StartingAngle)");
                return;
            }

            SendData("sMN mSCconfigbyfreq " + ((int)EUserLevel.MaintenancePersonnel).ToString("X2") + " " + PASSWORD_MAINTENANCE_PERSONNEL + " +" + Frequency.ToString() + " " + ((int)AngularResolution).ToString("X2") + " +" + StartingAngle.ToString("N1",System.Globalization.CultureInfo.InvariantCulture) + " +" + ScanWidth.ToString("N1",System.Globalization.CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Same checks as ConfigByFreqAndAng without the frequency range; resolution is sent with
        /// four decimals, 0.25 as "+0.2500", followed by the rough frequency code.
        /// </summary>
        public void ConfigByAng(ERoughFrequency Frequency, float AngularResolution, float StartingAngle = 55.0f, float ScanWidth = 70.0f)
        {
            if (AngularResolution < 0.1f || AngularResolution > 1.0f)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong angular resolution, must be 0.1 - 1")));
                Debug.WriteLine("Wrong angular resolution, must be 0.1 - 1");
                return;
            }
            if (StartingAngle < 55.0f || StartingAngle > 125.0f)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong starting angle, must be 55 - 124")));
                Debug.WriteLine("Wrong starting angle, must be 55 - 124");
                return;
            }
            if (ScanWidth < 0.0f || ScanWidth > 125.0f - StartingAngle)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong ScanWidth, must be 0 - (124-StartingAngle)")));
                Debug.WriteLine("Wrong ScanWidth, must be 0 - (124-StartingAngle)");
                return;
            }

            SendData("sMN mSCconfigbyang " + ((int)EUserLevel.MaintenancePersonnel).ToString("X2") + " " + PASSWORD_MAINTENANCE_PERSONNEL + " +" + AngularResolution.ToString("N4",System.Globalization.CultureInfo.InvariantCulture) + " " + ((int)Frequency).ToString("X2") + " +" + StartingAngle.ToString("N1",System.Globalization.CultureInfo.InvariantCulture) + " +" + ScanWidth.ToString("N1",System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Always logs in first, whatever the current level; the sMA acknowledgement raises
        /// OnParametersSaved and the sAN answer reports the result.
        /// </summary>
        public void SaveParameters()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            SendData("sMN mEEwriteall");
        }

        /// <summary>
        /// Leaves configuration; the level is queried here and again when the Run answer arrives.
        /// </summary>
        public void Run()
        {
            SendData("sMN Run");
            SendData("sMN GetAccessMode");
        }

        /// <summary>
        /// The acknowledgement of mDCreset closes the socket in ProcessFirstMessage.
        /// </summary>
        public void Reset()
        {
            SelectUserLevel(EUserLevel.MaintenancePersonnel);

            SendData("sMN mDCreset");
        }

        /// <summary>
        /// PhaseOffset must be 0 to 60. Slave with 30 sends "sWN SYtype 02" then "sWN SYphas +30";
        /// NoSync sends only the type.
        /// </summary>
        public void Synchronize(ESyncMode SyncMode, int PhaseOffset = 0)
        {
            if (PhaseOffset < 0 || PhaseOffset > 60)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong PhaseOffset, must be 0 - 60")));
                Debug.WriteLine("Wrong PhaseOffset, must be 0 - 60");
                return;
            }

            // As in ConfigByFreqAndAng, an Unknown level skips this login.
            if ((int) InfoLMS.UserLevel < (int)EUserLevel.AuthorisedClient)
                SelectUserLevel(EUserLevel.AuthorisedClient);

            SendData("sWN SYtype " + ((int)SyncMode).ToString("X2"));
            if ((int)SyncMode > (int)ESyncMode.NoSync)
                SendData("sWN SYphas +" + PhaseOffset);
        }
        
        /// <summary>
        /// FLsel carries the whole bitmask, so the other filters' states from InfoLMS are added in;
        /// with edge and mean already on it sends "+11".
        /// </summary>
        public void EnableMedianFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);
            byte val=(byte) 1;

            if (InfoLMS.Filters.EdgeFilterEnabled ==true)
                val += (byte) 2;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;

            // The mask is written in decimal.
            SendData("sWN FLsel +"+ val);
            // The intended state goes into a copy in the draft. ProcessFirstMessage copies it into
            // InfoLMS only when the FLsel write is confirmed.
            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.MedianFilterEnabled = true;
        }

        /// <summary>
        /// With median on and range and mean off, 2 + 1 = 3 is sent.
        /// </summary>
        public void EnableEdgeFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 2;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;

            SendData("sWN FLsel +" + val);

            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.EdgeFilterEnabled = true;
        }

        /// <summary>
        /// Limits must be 700 to 3000 with TopLimit not below BottomLimit. The range is written
        /// with four decimals (700 as "+700.0000") before the FLsel mask is sent.
        /// </summary>
        public void EnableRangeFilter(float BottomLimit, float TopLimit)
        {
            if (BottomLimit < 700 || BottomLimit > 3000)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong bottom limit of range filter, must be 700 - 3000")));
                Debug.WriteLine("Wrong bottom limit of range filter, must be 700 - 3000");
                return;
            }
            if (TopLimit < BottomLimit || TopLimit > 3000)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong top limit of range filter, must be BottomLimit - 3000")));
                Debug.WriteLine("Wrong top limit of range filter, must be BottomLimit - 3000");
                return;
            }

            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 4;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.EdgeFilterEnabled == true)
                val += (byte) 2;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;
                
            SendData("sWN FLrang +" + BottomLimit.ToString("F4",System.Globalization.CultureInfo.InvariantCulture) + " +" + TopLimit.ToString("F4",System.Globalization.CultureInfo.InvariantCulture));
            SendData("sWN FLsel +" + val.ToString());

            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.RangeFilterEnabled = true;
        }

        /// <summary>
        /// NumberOfMeans must be 2 to 200. Sends the mean setting "00FF" first, then the requested
        /// count in four hex digits (10 as "000A"), then the FLsel mask.
        /// </summary>
        public void EnableMeanFilter(int NumberOfMeans)
        {
            if (NumberOfMeans < 2 || NumberOfMeans > 200)
            {
                OnException?.Invoke(this, new ExceptionEventArgs(new Exception("Wrong number of means in mean filter, must be 2 - 200")));
                Debug.WriteLine("Wrong number of means in mean filter, must be 2 - 200");
                return;
            }

            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 8;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.EdgeFilterEnabled == true)
                val += (byte) 2;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            SendData("sWN FLmean 0 00FF");
            SendData("sWN FLmean 0 " + NumberOfMeans.ToString("X4"));

            SendData("sWN FLsel +" + val.ToString());

            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.MeanFilterEnabled = true;
        }

        /// <summary>
        /// Same mask built from InfoLMS without the median bit; with edge and range on it sends
        /// "+6".
        /// </summary>
        public void DisableMedianFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);
            byte val=(byte) 0;

            if (InfoLMS.Filters.EdgeFilterEnabled == true)
                val += (byte) 2;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;

            SendData("sWN FLsel +" + val.ToString());

            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.MedianFilterEnabled = false;
        }

        /// <summary>
        /// With median, range and mean on, 1 + 4 + 8 = 13 is sent.
        /// </summary>
        public void DisableEdgeFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 0;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;

            SendData("sWN FLsel +" + val.ToString());
            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.EdgeFilterEnabled = false;
        }

        /// <summary>
        /// The mask keeps every current filter except range.
        /// </summary>
        public void DisableRangeFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 0;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.EdgeFilterEnabled == true)
                val += (byte) 2;

            if (InfoLMS.Filters.MeanFilterEnabled == true)
                val += (byte) 8;

            SendData("sWN FLsel +" + val.ToString());
            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.RangeFilterEnabled = false;
        }

        /// <summary>
        /// With no other filter on the mask is "+0", which turns every filter off.
        /// </summary>
        public void DisableMeanFilter()
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            byte val=(byte) 0;

            if (InfoLMS.Filters.MedianFilterEnabled == true)
                val += (byte) 1;

            if (InfoLMS.Filters.EdgeFilterEnabled == true)
                val += (byte) 2;

            if (InfoLMS.Filters.RangeFilterEnabled == true)
                val += (byte) 4;

            SendData("sWN FLsel +" + val.ToString());
            InfoLMSDraft.Filters = InfoLMS.Filters.Copy();
            InfoLMSDraft.Filters.MeanFilterEnabled = false;
        }

        /// <summary>
        /// The start source goes in the second field and the stop source after four zero fields,
        /// each as two hex digits; the draft is copied into InfoLMS on the IOgcfg acknowledgement.
        /// </summary>
        public void SelectTrigger(ETriggerSource StartSource, ETriggerSource StopSource)
        {
            SelectUserLevel(EUserLevel.AuthorisedClient);

            SendData("sWN IOgcfg 00 " + ((int)StartSource).ToString("X2") + " 0000 0000 0000 0000 " + ((int)StopSource).ToString("X2") + " 0000 0000 0000 0000");
            InfoLMSDraft.StartTrigger = StartSource;
            InfoLMSDraft.StopTrigger = StopSource;
        }

        //metoda pro testovani skeneru
        public bool IsAlive()
        {
            // Same check as the Connected property.
            return port.GetConnected();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Computed on every read, so each access builds a new set from the current RawData.
        /// </summary>
        public XYZDataSet XYZData { get { return GetXYZData(); } }

        /// <summary>
        /// Holds "Unknown" until a DeviceIdent answer arrives.
        /// </summary>
        public String Name { get { return InfoLMS.Name; } }
        public bool Connected { get { return port.GetConnected(); } }
        /// <summary>
        /// Returns the live InfoLMS object, not a copy.
        /// </summary>
        public Object Params { get { return this.InfoLMS; } }

        #endregion
    
        #region Helper Methods
        /// <summary>
        /// Copies RawData, then turns each point into a vector of length Distance along -X, passed
        /// with the negated angle and Float3.DirZ to TransformRotationAxis. Points with distance
        /// 500 or less become Float3.Zero, so the list length equals the point count.
        /// </summary>
        private XYZDataSet GetXYZData()
        {
            RawDataSet data = new RawDataSet(RawData);
            XYZDataSet XYZData = new XYZDataSet();
            XYZData.ScanFrequency = data.ScanFrequency;
            XYZData.TypeOfData = data.TypeOfData;
            
            for (int i = 0; i < data.RawPoints.Count; i++)
            {
                if (data.RawPoints[i].Distance > 500)
                 {
                     // 1800000 units per π radians is 10000 per degree: 553000 becomes 55.3
                     // degrees, about 0.965 radians.
                     double angleOfMeasuredPoint = data.RawPoints[i].Angle * Math.PI / 1800000.0;

                     Float3 currentPoint = new Float3((-data.RawPoints[i].Distance), 0, 0);
                     currentPoint = currentPoint.TransformRotationAxis(Float3.DirZ, (float)(-angleOfMeasuredPoint));

                     XYZData.XYZPoints.Add(currentPoint);
                 }
		         else
                      XYZData.XYZPoints.Add(Float3.Zero);
             }
            return XYZData;
        }

        /// <summary>
        /// XOR of every byte; empty input gives 0. For 0x73 and 0x4D the result is 0x3E.
        /// </summary>
        private Byte ComputeCRC(Byte[] input)
        {
            Byte crc = 0;

            foreach (Byte data in input)
                crc ^= data;

            return crc;
        }

        /// <summary>
        /// Reinterprets the 32 bits as an IEEE single: "43C80000" gives 400.0 and "3F800000" gives
        /// 1.0. GetBytes and ToSingle use the same host order, so the bit pattern is kept.
        /// </summary>
        private float HEX2float(string hexString)
        {
            UInt32 num = UInt32.Parse(hexString,System.Globalization.NumberStyles.AllowHexSpecifier);
            return BitConverter.ToSingle(BitConverter.GetBytes(num),0);
        }
    #endregion

    }
}
