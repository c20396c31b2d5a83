/*
 * Wraps a native laser-profile scanner driver, loaded through P/Invoke, in a sensor object that
 * connects over Ethernet, serial or FireWire, reads and writes device settings and turns measured
 * profiles into arrays of X/Z points. One native handle, kept in hDevice, is created on the first
 * connect attempt and reused until Dispose deletes it, and every native call in the class goes
 * through it. Most settings live in shared feature words, such as threshold with two filter flags,
 * shutter time with an auto flag, and one filter word holding averaging, median, X range and
 * invalid-point bits, so each setter reads the whole word, changes its own bits and writes it
 * back. A caller connects first, may change settings, starts continuous transfer with StartMeas,
 * pulls profiles with GetValues, and ends with StopMeas, Disconnect or Dispose; an event fires
 * after each successful connect, close, start and stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Sensors.Scanners.MicroEpsilonSC2750
{

    #region API Communication Layer

    /// <summary>
    ///     <para>Implements the communication layer for the API layer. This class acts as a wrapper between the class-oriented C# .NET garbage collector and the more primitive &quot;unmanaged&quot; C++ thread interface.</para>
    /// </summary>
    public class scanCONTROL : Sensor, IScanner, ISensor
    {
        #region CONSTANTS

        /// <summary>
        /// Length of the buffer GetAvailableDevices hands to the driver, so one scan can report at
        /// most this many interfaces.
        /// </summary>
        public const Int32 MAX_INTERFACE_COUNT = 5;
        /// <summary>
        /// Measuring range written during a connect when the device's filter word holds range code
        /// 0.
        /// </summary>
        const XRanges DEFAULT_XRANGE = XRanges.PLUSMINUS_50;
        /// <summary>
        /// Address that Open passes unchanged to ConnectETH.
        /// </summary>
        const String DEFAULT_IP = "10.0.41.68";
        /// <summary>
        /// Relative path of the native driver library; every DllImport in dllAPI loads its entry
        /// point from this one file.
        /// </summary>
        const String DRIVER_DLL_NAME = "../../lib/Sensors/Scanners/ScannerMicroEpsilonSC2750.dll";
        /// <summary>
        /// Byte size of the name buffer GetDeviceName gives the driver, so the decoded name can be
        /// at most this many bytes before trailing NULs are trimmed.
        /// </summary>
        const int BUFFER_SHORTSTRING_LENGTH = 300;
        #endregion

        #region CLASSES

        /// <summary>
        /// Snapshot of the scanner's identity and settings, taken once in the constructor; later
        /// changes on the device do not reach an existing instance.
        /// </summary>
        public class SensorInformation
        {
            public InterfaceType Interface;
            public UInt32 Resolution;
            public UInt32 PacketDelay;
            public ScannerType DeviceType;
            public String DeviceName;
            public UInt32[] FirmwareVersions;
            public UInt32 SerialNumber;
            public UInt32 ShutterTime;
            public UInt32 IdleTime;
            public Boolean AutoShutter;
            public Boolean AmbientLightSupression;
            public Boolean VideoFilter;
            public UInt32 ReflectionThreshold;
            public Boolean InvalidPointsFilter;
            public LaserModes LaserPower;
            public XRanges XRange;
            public NumSamples MedianFilter;
            public NumSamples AverageFilter;

            /// <summary>
            /// Each assignment reads a scanCONTROL property, and most of those call the native
            /// driver, so building one snapshot makes roughly one native call per field, with the
            /// threshold word and the filter word each read several times. Failed reads arrive as
            /// the properties' fallback values (0, false, LaserModes.OFF, an empty name or an empty
            /// version array) with nothing here to mark them. Resolution and DeviceType are served
            /// from the class caches once those are filled.
            /// </summary>
            public SensorInformation(scanCONTROL scan)
            {
                this.Interface = scan.Interface;
                Resolution = scan.Resolution;
                PacketDelay = scan.PacketDelay;
                DeviceType = scan.DeviceType;
                DeviceName = scan.DeviceName;
                FirmwareVersions = scan.FirmwareVersions;
                SerialNumber = scan.SerialNumber;
                ShutterTime = scan.ShutterTime;
                IdleTime = scan.IdleTime;
                AutoShutter = scan.AutoShutter;
                AmbientLightSupression = scan.AmbientLightSupression;
                VideoFilter = scan.VideoFilter;
                ReflectionThreshold = scan.ReflectionThreshold;
                InvalidPointsFilter = scan.InvalidPointsFilter;
                LaserPower = scan.LaserPower;
                XRange = scan.XRange;
                MedianFilter = scan.MedianFilter;
                AverageFilter = scan.AverageFilter;
            }
        }

        /// <summary>
        /// Return codes of the native calls. The feature, connect, disconnect and transfer wrappers
        /// accept only OK as success; every other value, including the positive codes 2 to 4, is
        /// logged and handled as an error. NOT_AVAILABLE serves only as the starting value of local
        /// result variables.
        /// </summary>
        public class ReturnValues
        {
            public const Int32 DEVICE_NAME_NOT_SUPPORTED = 4;
            public const Int32 PACKET_SIZE_CHANGED = 3;
            public const Int32 CONTAINER_MODE_HEIGHT_CHANGED = 2;
            public const Int32 OK = 1;
            public const Int32 NOT_AVAILABLE = 0;
        }

        #endregion
        #region INTERFACETYPE (scanCONTROL): enum
        /// <summary>
        /// Interface kinds passed to CreateLLTDevice and returned by GetInterfaceType; the enum
        /// crosses the P/Invoke boundary as a plain int, so these numbers must stay equal to the
        /// driver's.
        /// </summary>
        public enum InterfaceType : int
        {
            INTF_TYPE_UNKNOWN = 0,
            INTF_TYPE_SERIAL = 1,
            INTF_TYPE_FIREWIRE = 2,
            INTF_TYPE_ETHERNET = 3
        }
        #endregion
        #region LASERMODES (scanCONTROL)
        /// <summary>
        /// Laser power level; GetLaser casts the raw laser feature word straight into this enum, so
        /// a device value outside 0 to 2 shows up as an unnamed enum value rather than an error.
        /// </summary>
        public enum LaserModes : int
        {
            OFF = 0,
            HALF = 1,
            FULL = 2
        }
        #endregion
        #region NUMSAMPLES (scanCONTROL)
        /// <summary>
        /// Sample counts for the median and average filters. The values 0 to 3 each fit in the
        /// two-bit fields that SetMedianFilter and SetAverageFilter write into the filter word.
        /// </summary>
        public enum NumSamples : int
        {
            DISABLE_FILTER = 0,
            SAMPLES_3 = 1,
            SAMPLES_5 = 2,
            SAMPLES_7 = 3
        }
        #endregion
        #region PROFILECONFIG (scanCONTROL)
        /// <summary>
        /// Profile formats for GetActualProfile and ConvertProfile2Values; GetValues passes
        /// PURE_PROFILE to both calls, and the two must agree so the converter reads the buffer in
        /// the layout it was filled with. PROFILE, CONTAINER and VIDEO_IMAGE share the value 1 and
        /// therefore compare equal.
        /// </summary>
        public enum ProfileConfig : int
        {
            NONE = 0,
            PROFILE = 1,
            CONTAINER = 1,
            VIDEO_IMAGE = 1,
            PURE_PROFILE = 2,
            QUARTER_PROFILE = 3,
            CSV_PROFILE = 4,
            PARTIAL_PROFILE = 5
        }
        #endregion
        #region SCANNERTYPE (scanCONTROL)
        /// <summary>
        /// Scanner model codes reported by GetLLTType. LLT25 and scanCONTROL28xx_25 share 0, which
        /// is also the class's empty marker in the scannerType field, so GetScannerType asks the
        /// driver again whenever the cached value is 0.
        /// </summary>
        public enum ScannerType : int
        {
            StandardType = -1,

            LLT25 = 0,
            LLT100 = 1,

            scanCONTROL28xx_25 = 0,
            scanCONTROL28xx_100 = 1,
            scanCONTROL28xx_10 = 2,
            scanCONTROL28xx_xxx = 999,

            scanCONTROL27xx_25 = 1000,
            scanCONTROL27xx_100 = 1001,
            scanCONTROL27xx_50 = 1002,
            scanCONTROL2751_100 = 1021,
            scanCONTROL2702_50 = 1032,
            scanCONTROL27xx_xxx = 1999
        }
        #endregion
        #region TRANSFERPROFILETYPE (scanCONTROL)
        /// <summary>
        /// Transfer modes for TransferProfiles; StartMeas and StopMeas both pass NORMAL_TRANSFER
        /// and differ only in the enable flag.
        /// </summary>
        public enum TransferProfileType : int
        {
            NORMAL_TRANSFER = 0,
            SHOT_TRANSFER = 1,
            NORMAL_CONTAINER_MODE = 2,
            SHOT_CONTAINER_MODE = 3
        }
        #endregion
        #region XRANGES (scanCONTROL)
        /// <summary>
        /// Measuring-range codes stored in bits 4 to 6 of the filter word. They start at 1, leaving
        /// 0 to mean that no range is set, which ConnectionProcedure tests for and replaces with
        /// DEFAULT_XRANGE.
        /// </summary>
        public enum XRanges : int
        {
            PLUSMINUS_4 = 1,
            PLUSMINUS_5 = 2,
            PLUSMINUS_10 = 3,
            PLUSMINUS_20 = 4,
            PLUSMINUS_40 = 5,
            PLUSMINUS_50 = 6,
            PLUSMINUS_100 = 7
        }
        #endregion

        /// <summary>
        /// The attribute makes instances of this delegate, when marshalled to native code as a
        /// function pointer, be called with the C calling convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SR_FuncCB(IntPtr srCam, uint msg, uint param, string data);

        #region DLL Headings (scanCONTROL) : C-type parameter bypasses -> association with Win32-style API library
        /// <summary>
        /// P/Invoke declarations for the driver. The device handle travels as a 32-bit unsigned
        /// integer and every entry point uses StdCall. Feature codes select which device setting
        /// GetFeature reads or SetFeature writes; the class passes the FEATURE_ codes for both
        /// directions.
        /// </summary>
        private class dllAPI
        {
            /// <summary>
            /// Bit flags in the result of ConvertProfile2Values; GetValues accepts the converted
            /// arrays only when both bits are set.
            /// </summary>
            public const uint CONVERT_X = 0x00000800;
            public const uint CONVERT_Z = 0x00001000;

            /// <summary>
            /// Code GetSerialNumber passes to GetFeature.
            /// </summary>
            public const uint FEATURE_FUNCTION_SERIAL = 0xF0000410;

            /// <summary>
            /// Code used by GetLaser and SetLaser; the whole feature word is the LaserModes value.
            /// </summary>
            public const uint FEATURE_FUNCTION_LASERPOWER = 0xF0F00824;
            public const uint INQUIRY_FUNCTION_LASERPOWER = 0xF0F00524;

            public const uint FEATURE_FUNCTION_MEASURINGFIELD = 0xF0F00880;
            public const uint INQUIRY_FUNCTION_MEASURINGFIELD = 0xF0F00580;

            public const uint FEATURE_FUNCTION_TRIGGER = 0xF0F00830;
            public const uint INQUIRY_FUNCTION_TRIGGER = 0xF0F00530;

            /// <summary>
            /// Code of the shutter word: as the masks in the shutter methods lay it out, bits 0 to
            /// 11 hold the time and bit 24 the auto flag.
            /// </summary>
            public const uint FEATURE_FUNCTION_SHUTTERTIME = 0xF0F0081C;
            public const uint INQUIRY_FUNCTION_SHUTTERTIME = 0xF0F0051C;

            /// <summary>
            /// Code of the idle-time word, read masked to twelve bits and written as given.
            /// </summary>
            public const uint FEATURE_FUNCTION_IDLETIME = 0xF0F00800;
            public const uint INQUIRY_FUNCTION_IDLETIME = 0xF0F00500;

            public const uint FEATURE_FUNCTION_PROCESSING_PROFILEDATA = 0xF0F00804;
            public const uint INQUIRY_FUNCTION_PROCESSING_PROFILEDATA = 0xF0F00504;

            /// <summary>
            /// Code of the word shared by the reflection threshold (bits 0 to 9), ambient light
            /// suppression (bit 10) and video filter (bit 11).
            /// </summary>
            public const uint FEATURE_FUNCTION_THRESHOLD = 0xF0F00810;
            public const uint INQUIRY_FUNCTION_THRESHOLD = 0xF0F00510;

            public const uint FEATURE_FUNCTION_MAINTENANCEFUNCTIONS = 0xF0F0088C;
            public const uint INQUIRY_FUNCTION_MAINTENANCEFUNCTIONS = 0xF0F0058C;

            public const uint FEATURE_FUNCTION_ANALOGFREQUENCY = 0xF0F00828;
            public const uint INQUIRY_FUNCTION_ANALOGFREQUENCY = 0xF0F00528;

            public const uint FEATURE_FUNCTION_ANALOGOUTPUTMODES = 0xF0F00820;
            public const uint INQUIRY_FUNCTION_ANALOGOUTPUTMODES = 0xF0F00520;

            public const uint FEATURE_FUNCTION_CMMTRIGGER = 0xF0F00888;
            public const uint INQUIRY_FUNCTION_CMMTRIGGER = 0xF0F00588;

            public const uint FEATURE_FUNCTION_REARRANGEMENT_PROFILE = 0xF0F0080C;
            public const uint INQUIRY_FUNCTION_REARRANGEMENT_PROFILE = 0xF0F0050C;

            /// <summary>
            /// Code of the filter word: bits 0 to 1 average filter, 2 to 3 median filter, 4 to 6 X
            /// range, bit 11 invalid-point filter, as the accessors mask them.
            /// </summary>
            public const uint FEATURE_FUNCTION_PROFILE_FILTER = 0xF0F00818;
            public const uint INQUIRY_FUNCTION_PROFILE_FILTER = 0xF0F00518;

            public const uint FEATURE_FUNCTION_RS422_INTERFACE_FUNCTION = 0xF0F008C0;
            public const uint INQUIRY_FUNCTION_RS422_INTERFACE_FUNCTION = 0xF0F005C0;

            public const uint FEATURE_FUNCTION_SATURATION = 0xF0F00814;
            public const uint INQUIRY_FUNCTION_SATURATION = 0xF0F00514;

            public const uint FEATURE_FUNCTION_TEMPERATURE = 0xF0F0082C;
            public const uint INQUIRY_FUNCTION_TEMPERATURE = 0xF0F0052C;

            public const uint FEATURE_FUNCTION_CAPTURE_QUALITY = 0xF0F008C4;
            public const uint INQUIRY_FUNCTION_CAPTURE_QUALITY = 0xF0F005C4;

            public const uint FEATURE_FUNCTION_SHARPNESS = 0xF0F00808;
            public const uint INQUIRY_FUNCTION_SHARPNESS = 0xF0F00508;

            /// <summary>
            /// Code used by GetPacketDelay and SetPacketDelay, which pass the whole word through
            /// without masking.
            /// </summary>
            public const uint FEATURE_FUNCTION_PACKET_DELAY = 0x00000D08;

            #region DLL Methods
            /// <returns>
            /// Returns the created API allocation. When no device is created, or the configuration is incorrect, return value is 0
            /// </returns>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_CreateLLTDevice", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 CreateLLTDevice(InterfaceType iInterfaceType);


            /// <summary>
            /// Releases a native device object; Dispose and GetAvailableDevices call it once they
            /// are done with a handle.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_DelDevice", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 DelDevice(UInt32 pLLT);


            /// <summary>
            /// ConnectionProcedure calls this only after SetDeviceInterface has bound the handle,
            /// and treats any result other than OK as failure.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Connect", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 Connect(UInt32 pLLT);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Disconnect", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 Disconnect(UInt32 pLLT);


            /// <summary>
            /// Measuring calls this on every access and reads any nonzero result as transfer
            /// running.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_IsTransferingProfiles", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 IsTransferingProfiles(UInt32 pLLT);



            /// <summary>
            /// GetAvailableDevices reads the result as the number of entries written to
            /// pInterfaces, or as an error code when negative.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetDeviceInterfaces", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetDeviceInterfaces(UInt32 pLLT, UInt32[] pInterfaces, Int32 nSize);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetInterfaceType", CallingConvention = CallingConvention.StdCall)]
            public static extern scanCONTROL.InterfaceType GetInterfaceType(UInt32 pLLT);


            /// <summary>
            /// nInterface carries the packed address, port number or node ID; nAdditional is 115200
            /// for serial and 0 for the other kinds in this class.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetDeviceInterface", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 SetDeviceInterface(UInt32 pLLT, UInt32 nInterface, Int32 nAdditional);


            /// <summary>
            /// GetDeviceName passes null with size 0 for the vendor buffer, so only the device name
            /// is requested.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetDeviceName", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetDeviceName(UInt32 pLLT, Byte[] pDevName, Int32 nDevNameSize, Byte[] pVendName, Int32 nVenNameSize);


            /// <summary>
            /// The model code is written through the ref parameter; the return value reports
            /// success.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetLLTType", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetLLTType(UInt32 pLLT, ref scanCONTROL.ScannerType ScannerType);


            /// <summary>
            /// The three ref parameters receive the version values that GetLLTVersions returns in
            /// this order.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetLLTVersions", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetLLTVersions(UInt32 pLLT, ref UInt32 DSP, ref UInt32 FPGA1, ref UInt32 FPGA2);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_TranslateErrorValue", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 TranslateErrorValue(UInt32 pLLT, Int32 ErrorValue, Byte[] pString, Int32 nStringSize);

            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetResolutions", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetResolutions(UInt32 pLLT, UInt32[] pValue, Int32 nSize);



            /// <summary>
            /// Reads one feature word into pValue; every wrapper checks the result against OK
            /// before trusting the value.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetFeature", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetFeature(UInt32 pLLT, UInt32 Function, ref UInt32 pValue);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetFeature", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 SetFeature(UInt32 pLLT, UInt32 Function, UInt32 Value);


            /// <summary>
            /// SetResolution updates the resolution cache only when this returns OK.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetResolution", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 SetResolution(UInt32 pLLT, UInt32 Value);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetResolution", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetResolution(UInt32 pLLT, ref UInt32 Value);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetProfileConfig", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 SetProfileConfig(UInt32 pLLT, scanCONTROL.ProfileConfig Value);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_TransferProfiles", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 TransferProfiles(UInt32 pLLT, scanCONTROL.TransferProfileType TransferProfileType, Int32 nEnable);


            /// <summary>
            /// GetValues passes null for the width, maximum, threshold, M0 and M1 arrays and
            /// supplies only X and Z, then checks the CONVERT_X and CONVERT_Z bits of the result.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_ConvertProfile2Values", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 ConvertProfile2Values(UInt32 pLLT, Byte[] pProfile, UInt32 nResolution, scanCONTROL.ProfileConfig ProfileConfig, scanCONTROL.ScannerType ScannerType, UInt32 nReflection,
                Int32 nConvertToMM, UInt16[] pWidth, UInt16[] pMaximum, UInt16[] pThreshold, Double[] pX, Double[] pZ, UInt32[] pM0, UInt32[] pM1);


            /// <summary>
            /// GetValues compares the result with the buffer length to decide whether a complete
            /// profile arrived; pLostProfiles receives a counter through the ref parameter.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetActualProfile", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 GetActualProfile(UInt32 pLLT, Byte[] pBuffer, UInt32 nBuffersize, scanCONTROL.ProfileConfig ProfileConfig, ref UInt32 pLostProfiles);


            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Timestamp2TimeAndCount", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 Timestamp2TimeAndCount(Byte[] pBuffer, ref Double dTimeShutterOpen, ref Double dTimeShutterClose, ref UInt32 uiProfileCount);
            #endregion
        }
        #endregion

        /// <summary>
        /// One converted profile point. It is a mutable class, so Transform and SaturateZ change
        /// the instance in place and every holder of the same reference sees the change.
        /// </summary>
        public class XZpoint
        {
            #region X (scanCONTROL)
            /// <summary>
            /// Primitive coordinate denoting the lateral motion of the scanner.
            /// </summary>
            public double X = 0;
            #endregion
            #region Z (scanCONTROL)
            /// <summary>
            /// Primitive coordinate denoting the vertical motion of the scanner.
            /// </summary>
            public double Z = 0;
            #endregion

            #region CONTRUCTOR (scanCONTROL::XZpoint): Application entity for native XZ coord structure
            /// <param name="x">
            /// Lateral coordinate
            /// </param>
            /// <param name="z">
            /// Vertical coordinate
            /// </param>
            public XZpoint(double x, double z)
            {
                this.X = x;
                this.Z = z;
            }
            #endregion

            #region TRANSFORM (scanCONTROL::XZpoint): Affine transformation
            /// <param name="Xoffset">
            /// (number) Lateral offset -Affine transformation-
            /// </param>
            /// <param name="Zoffset">
            /// (number) Vertical offset -Affine transformation-
            /// </param>
            /// <param name="Xscale">
            /// (optional) (Default = 1) (number) Lateral transformation factor
            /// </param>
            /// <param name="Zscale">
            /// (optional) (Default = 1) (number) Vertical transformation factor
            /// </param>
            public void Transform(double Xoffset, double Zoffset, double Xscale = 1, double Zscale = 1)
            {
                // Scaling runs before the offset, giving X*Xscale + Xoffset: X = 2 with Xscale 10
                // and Xoffset 5 becomes 25, whereas offset-then-scale would give 70. The same
                // order holds for Z.
                this.X *= Xscale;
                this.Z *= Zscale;

                this.X += Xoffset;
                this.Z += Zoffset;
            }
            #endregion

            #region SATURATEZ (scanCONTROL::XZpoint): Saturation Algorithm
            /// <summary>
            /// Clamps Z into the range [lowLimit, highLimit].
            /// </summary>
            public void SaturateZ(double lowLimit, double highLimit)
            {
                // The low bound is tested first, so if lowLimit exceeds highLimit the value ends
                // at highLimit: lowLimit 5, highLimit 3 and Z = 0 becomes 5, then 3.
                if ( Z < lowLimit )
                    Z = lowLimit;
                if ( Z > highLimit )
                    Z = highLimit;
            }
            #endregion

            #region PointType Type Conversion (scanCONTROL::XZpoint)

            /// <summary>
            /// Explicit conversion from <see cref="XZpoint"/> to <see cref="System.Drawing.Point"/>.<br />
            /// Coordinates are truncated towards zero.
            /// </summary>
            public static explicit operator System.Drawing.Point(XZpoint point)
            {
                // X goes to the point's X and Z to its Y; for example (2.9, -2.9) becomes (2, -2).
                return new System.Drawing.Point((int)point.X, (int)point.Z);
            }

            #endregion
        }

        #region ChangedEventHandler (scanCONTROL::delegate): E
        /// <summary>
        /// Signature shared by the four state-change events, each of which the class raises with
        /// EventArgs.Empty.
        /// </summary>
        public delegate void ChangedEventHandler(Object sender, EventArgs e);
        #endregion


        #region CALLBACKTYPE (scanCONTROL)
        public enum CallbackType : int
        {
            STD_CALL = 0,
            C_DECL = 1
        }
        #endregion

        /// <summary>
        /// Backing field for OnConnected; ConnectionProcedure copies it to a local before invoking
        /// it.
        /// </summary>
        private ChangedEventHandler onConnected;
        /// <summary>
        ///     <para>Raised after a connection to the scanner has been established.</para>
        /// </summary>
        public event ChangedEventHandler OnConnected
        {
            // Lock-free subscription: the current list is combined with the new handler and
            // published with CompareExchange, and the loop retries if another thread replaced the
            // field between the read and the exchange, so concurrent subscribers are never lost.
            add { ChangedEventHandler vOnConnected = this.onConnected; ChangedEventHandler vPrevOnConnected; do { vPrevOnConnected = vOnConnected; ChangedEventHandler vNewOnConnected = (ChangedEventHandler)Delegate.Combine(vPrevOnConnected, value); vOnConnected = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onConnected, vNewOnConnected, vPrevOnConnected); } while ((object)vOnConnected != (object)vPrevOnConnected); }
            // Same retry loop with Delegate.Remove, which drops the last matching registration;
            // removing a handler that was never added leaves the list unchanged.
            remove { ChangedEventHandler vOnConnected = this.onConnected; ChangedEventHandler vPrevOnConnected; do { vPrevOnConnected = vOnConnected; ChangedEventHandler vNewOnConnected = (ChangedEventHandler)Delegate.Remove(vPrevOnConnected, value); vOnConnected = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onConnected, vNewOnConnected, vPrevOnConnected); } while ((object)vOnConnected != (object)vPrevOnConnected); }
        }

        /// <summary>
        /// Backing field raised by Disconnect, after isConnected has been cleared.
        /// </summary>
        private ChangedEventHandler onClosed;
        /// <summary>
        ///     <para>Raised after the connection to the scanner has been closed.</para>
        /// </summary>
        /// <remarks>
        ///		<para>An example of a proper method binding with this construction, void OnClosing(Object sender, EventArgs e).</para>
        /// </remarks>
        public event ChangedEventHandler OnClosed
        {
            // Same compare-and-swap registration loop as OnConnected.
            add { ChangedEventHandler vOnClosed = this.onClosed; ChangedEventHandler vPrevOnClosed; do { vPrevOnClosed = vOnClosed; ChangedEventHandler vNewOnClosed = (ChangedEventHandler)Delegate.Combine(vPrevOnClosed, value); vOnClosed = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onClosed, vNewOnClosed, vPrevOnClosed); } while ((object)vOnClosed != (object)vPrevOnClosed); }
            remove { ChangedEventHandler vOnClosed = this.onClosed; ChangedEventHandler vPrevOnClosed; do { vPrevOnClosed = vOnClosed; ChangedEventHandler vNewOnClosed = (ChangedEventHandler)Delegate.Remove(vPrevOnClosed, value); vOnClosed = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onClosed, vNewOnClosed, vPrevOnClosed); } while ((object)vOnClosed != (object)vPrevOnClosed); }
        }

        /// <summary>
        /// Backing field raised by StartMeas after the driver accepted the start and the pause has
        /// passed.
        /// </summary>
        private ChangedEventHandler onMeasureStart; 
        /// <summary>
        ///     <para>Raised after the continuous measurement has been started.</para>
        /// </summary>
        public event ChangedEventHandler OnMeasureStart
        {
            // Same compare-and-swap registration loop as OnConnected.
            add { ChangedEventHandler vOnMeasureStart = this.onMeasureStart; ChangedEventHandler vPrevOnMeasureStart; do { vPrevOnMeasureStart = vOnMeasureStart; ChangedEventHandler vNewOnMeasureStart = (ChangedEventHandler)Delegate.Combine(vPrevOnMeasureStart, value); vOnMeasureStart = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onMeasureStart, vNewOnMeasureStart, vPrevOnMeasureStart); } while ((object)vOnMeasureStart != (object)vPrevOnMeasureStart); }
            remove { ChangedEventHandler vOnMeasureStart = this.onMeasureStart; ChangedEventHandler vPrevOnMeasureStart; do { vPrevOnMeasureStart = vOnMeasureStart; ChangedEventHandler vNewOnMeasureStart = (ChangedEventHandler)Delegate.Remove(vPrevOnMeasureStart, value); vOnMeasureStart = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onMeasureStart, vNewOnMeasureStart, vPrevOnMeasureStart); } while ((object)vOnMeasureStart != (object)vPrevOnMeasureStart); }
        }

        /// <summary>
        /// Backing field raised by StopMeas, including when Disconnect or Dispose stops a running
        /// transfer first.
        /// </summary>
        private ChangedEventHandler onMeasureStop;
        /// <summary>
        ///     <para>Raised after the continuous measurement has been stopped.</para>
        /// </summary>
        public event ChangedEventHandler OnMeasureStop
        {
            // Same compare-and-swap registration loop as OnConnected.
            add { ChangedEventHandler vOnMeasureStop = this.onMeasureStop; ChangedEventHandler vPrevOnMeasureStop; do { vPrevOnMeasureStop = vOnMeasureStop; ChangedEventHandler vNewOnMeasureStop = (ChangedEventHandler)Delegate.Combine(vPrevOnMeasureStop, value); vOnMeasureStop = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onMeasureStop, vNewOnMeasureStop, vPrevOnMeasureStop); } while ((object)vOnMeasureStop != (object)vPrevOnMeasureStop); }
            remove { ChangedEventHandler vOnMeasureStop = this.onMeasureStop; ChangedEventHandler vPrevOnMeasureStop; do { vPrevOnMeasureStop = vOnMeasureStop; ChangedEventHandler vNewOnMeasureStop = (ChangedEventHandler)Delegate.Remove(vPrevOnMeasureStop, value); vOnMeasureStop = System.Threading.Interlocked.CompareExchange<ChangedEventHandler>(ref this.onMeasureStop, vNewOnMeasureStop, vPrevOnMeasureStop); } while ((object)vOnMeasureStop != (object)vPrevOnMeasureStop); }
        }

        #region GetInterfaceType (scanCONTROL)
        /// <summary>
        /// Asked of the driver on every call; unlike resolution and scanner type, nothing is
        /// cached.
        /// </summary>
        private InterfaceType GetInterfaceType()
        {
            return dllAPI.GetInterfaceType(hDevice);
        }
        #endregion
        #region ConnectionProcedure: Connection Entity (scanCONTROL)

        #region Connection Accumulation: The provision of a centralized connection agent between the scanCONTROL C++/C DLL and the .NET C# client program for all transferral media.
        /// <param name="Interface">
        /// [Type: <cref="MicroEpsilonSC2750.scanCONTROL.InterfaceType"/>]
        /// </param>
        /// <param name="nInterface">
        /// [Type: Value of uint type]
        /// </param>
        /// <param name="nAdditional">
        /// [Type: Value of type int, explicitly qualified as 0, 115200]
        /// </param>
        /// <returns>
        /// [Type: bool]
        /// </returns>
        private Boolean ConnectionProcedure(InterfaceType Interface, UInt32 nInterface, Int32 nAdditional)
        {
            // The steps run in this order: reuse or create the native handle, bind it to the
            // address, connect, apply a default measuring range if none is set, then mark the
            // object connected and raise OnConnected. nInterface is the packed IP address, the COM
            // port number or the FireWire node ID. nAdditional is 115200 for serial and 0
            // otherwise. Any failure returns false with Connected still false.
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            #region See: Do not call connect twice in a row.
            /// <summary>
            /// Do not call connect twice in a row.
            /// </summary>
            #endregion
            if ( Connected )
            {
                // A connect on an already connected object is refused rather than rebinding the
                // handle; Disconnect must come first to switch address or interface.
                Debug.WriteLine("scanCONTROL: Already connected");
                return false;
            }

            #region See: neue Verbindung erzeugen
            /// <summary>
            /// neue Verbindung erzeugen
            /// </summary>
            #endregion
            if ( hDevice == 0 )
            {
                // The handle is created only when none exists. After a failed SetDeviceInterface
                // or Connect it is kept, and the next attempt reuses it with the interface kind it
                // was created with, even if another kind is requested then.
                hDevice = dllAPI.CreateLLTDevice(Interface);

                if ( hDevice == 0 )
                {
                    Debug.WriteLine("scanCONTROL: Error during creating LLT object");
                    return false;
                }
            }

            // A result other than OK aborts here with the handle kept and Connected still false.
            returnVal = dllAPI.SetDeviceInterface(hDevice, nInterface, nAdditional);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when applying IP address/Node ID/COM number");
                return false;
            }

            returnVal = dllAPI.Connect(hDevice);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when connecting");
                return false;
            }

            #region See: set default-xrange
            /// <summary>
            /// set default-xrange
            /// </summary>
            #endregion
            if ( GetXRange() == (XRanges)0x00 )
                SetXRange(DEFAULT_XRANGE);

            // Set only after the default-range step. That step is a read-modify-write of the
            // filter word, so a failed range read, which yields 0, also leads to DEFAULT_XRANGE
            // being written, and the result of that write is not checked.
            isConnected = true;

            #region See: Fire ConnectEvent
            /// <summary>
            /// Fire ConnectEvent
            /// </summary>
            #endregion
            ChangedEventHandler handler = onConnected;
            // The handler is copied to a local first so an unsubscribe on another thread between
            // the null test and the call cannot make it null. Handlers run synchronously before
            // true is returned, so an exception from one leaves the connect call with Connected
            // already true.
            if ( handler != null )
                handler(this, EventArgs.Empty);

            return true;
        }
        #endregion
        #endregion

        #region Get/SetThreshAndFilters (scanCONTROL): Helper subroutine/aggregate property methods corresponding to Threshold and Ambient Light, Video Filter.
        /// <summary>
        /// Reads the whole shared threshold word. A failed read returns 0, which the accessors see
        /// as threshold 0 with both filter flags off.
        /// </summary>
        private UInt32 GetThreshAndFilters()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0;

            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Threshold property");
                return 0;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Feature;
        }
        private Boolean GetAmbientLight()
        {
            // Bit 10 of the threshold word.
            return ( this.GetThreshAndFilters() & (UInt32)0x00000400 ) != 0;
        }

        private void SetAmbientLight(Boolean enable)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            // Read-modify-write keeps the threshold and the video-filter bit; if the read fails
            // the word starts from 0, so those fields are written back cleared.
            UInt32 Feature = this.GetThreshAndFilters();

            if ( enable )
                Feature |= (UInt32)0x00000400;
            else
                Feature &= (UInt32)0xFFFFFBFF;

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Ambient light supression property");
                return;
            }
        }

        private Boolean GetVideoFilter()
        {
            // Bit 11 of the threshold word.
            return ( this.GetThreshAndFilters() & (UInt32)0x00000800 ) != 0;
        }

        private void SetVideoFilter(Boolean enable)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            // Same read-modify-write as SetAmbientLight, changing only bit 11.
            UInt32 Feature = this.GetThreshAndFilters();

            if ( enable )
                Feature |= (UInt32)0x00000800;
            else
                Feature &= (UInt32)0xFFFFF7FF;

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Video filter property");
                return;
            }
        }

        private UInt32 GetThreshold()
        {
            // The low ten bits, so the result lies between 0 and 1023.
            return this.GetThreshAndFilters() & (UInt32)0x000003FF;
        }

        private void SetThreshold(UInt32 threshold)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = this.GetThreshAndFilters();

            // Clearing bits 0 to 9 and inserting the masked value keeps both flags. Input above
            // 1023 is cut to its low ten bits: 1500 (0x5DC) is written as 476 (0x1DC).
            Feature &= (UInt32)0xFFFFFC00;
            Feature |= ( threshold & (UInt32)0x000003FF );

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Threshold property");
                return;
            }
        }
        #endregion
        #region GetAutoShutter (scanCONTROL)
        private Boolean GetAutoShutter()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0x00000000;

            // Bit 24 of the shutter word is the auto flag; a failed read returns false, which
            // looks the same as auto shutter off.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Automatic shutter property");
                return false;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return ( Feature & (UInt32)0x01000000 ) != 0;
        }
        #endregion
        #region SetAutoShutter (scanCONTROL)
        private void SetAutoShutter(Boolean value)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            // Starts from ShutterTime, already masked to bits 0 to 11, so only the time and the
            // new flag are written and any other bits of the shutter word go out as 0. This takes
            // two native calls, one read and one write.
            UInt32 Feature = this.ShutterTime;

            if ( value )
                Feature |= (UInt32)0x01000000;
            else
                Feature &= (UInt32)0xFEFFFFFF;

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Automatic shutter property");
                return;
            }
        }
        #endregion
        #region GetShutterTime (scanCONTROL)
        private UInt32 GetShutterTime()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0x00000000;

            // Returns only bits 0 to 11, dropping the auto flag, so the range is 0 to 4095; 0 is
            // also what a failed read returns.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Shutter time property");
                return 0;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Feature & (UInt32)0x00000FFF;
        }
        #endregion
        #region SetShutterTime (scanCONTROL)
        private void SetShutterTime(UInt32 value)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            // The auto flag is read back first so a time change keeps it: 100 with auto on is
            // written as 0x01000064. The argument itself is not masked, so bits above 11 go to the
            // device as given, except bit 24, which always follows AutoShutter.
            UInt32 Feature = value;

            if ( this.AutoShutter )
                Feature |= (UInt32)0x01000000;
            else
                Feature &= (UInt32)0xFEFFFFFF;

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Shutter time property");
                return;
            }
        }
        #endregion
        #region GetIdleTime (scanCONTROL)
        private UInt32 GetIdleTime()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0x00000000;

            // Masked to twelve bits like the shutter time; 0 doubles as the failure result.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_IDLETIME, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Idle time property");
                return 0;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Feature & (UInt32)0x00000FFF;
        }
        #endregion
        #region SetIdleTime (scanCONTROL)
        private void SetIdleTime(UInt32 value)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // The argument is written as the whole word, without masking.
            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_IDLETIME, value);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Idle time property");
                return;
            }
        }
        #endregion

        #region GetLaser (scanCONTROL): Laser on/off
        private LaserModes GetLaser()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0;

            // A failed read reports OFF, the same as a laser that is switched off.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_LASERPOWER, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Laser power property");
                return LaserModes.OFF;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return (LaserModes)Feature;
        }
        #endregion
        #region SetLaser (scanCONTROL)
        private void SetLaser(LaserModes mode)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // The enum value is sent as the entire feature word.
            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_LASERPOWER, (UInt32)mode);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Laser power property");
                return;
            }
        }
        #endregion

        #region GetResolution: Resolution Query (scanCONTROL)
        private UInt32 GetResolution()
        {
            // Resolution is cached in the field, with 0 meaning not yet read. Once filled, the
            // cache answers every later read without asking the driver, and neither Disconnect nor
            // Dispose clears it. A failed read returns 0 and leaves the cache empty, so the next
            // read asks again.
            if ( resolution != 0 )
                return resolution;

            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Resolution = 0;

            returnVal = dllAPI.GetResolution(hDevice, ref Resolution);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when getting resolution");
                return 0;
            }

            resolution = Resolution; //cache it

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Resolution;
        }
        #endregion
        #region SetResolution (scanCONTROL)
        private void SetResolution(UInt32 value)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // The cache is updated only when the driver accepts the value; a rejected value leaves
            // the previous resolution cached.
            returnVal = dllAPI.SetResolution(hDevice, value);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when setting resolution");
                return;
            }
            else
                resolution = value;
        }
        #endregion

        #region GetScannerType (scanCONTROL)
        private ScannerType GetScannerType()
        {
            // Same cache pattern as resolution, with LLT25 (0) as the empty marker; a failed query
            // returns LLT25 and leaves the cache empty so the next access asks again.
            if (scannerType != scanCONTROL.ScannerType.LLT25)
                return scannerType;

            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            ScannerType ScannerType = ScannerType.LLT25;

            returnVal = dllAPI.GetLLTType(hDevice, ref ScannerType);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when getting scanner type");
                return ScannerType.LLT25;
            }

            scannerType = ScannerType; //cache it

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return ScannerType;
        }
        #endregion
        #region GetDeviceName (scanCONTROL)
        private String GetDeviceName()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            Byte[] DeviceName = new Byte[BUFFER_SHORTSTRING_LENGTH];

            // The buffer starts zero-filled and is decoded as UTF-8 with trailing NUL bytes
            // trimmed; a failed call gives an empty string.
            returnVal = dllAPI.GetDeviceName(hDevice, DeviceName, BUFFER_SHORTSTRING_LENGTH, null, 0);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when getting scanner name");
                return "";
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return System.Text.Encoding.UTF8.GetString(DeviceName).TrimEnd('\0');
        }
        #endregion

        #region SetFilterProperty/GetFilterProperty (scanCONTROL)
        /// <summary>
        /// Writes the whole filter word. It returns false on error, but the filter accessors ignore
        /// that result, so a failed write shows only in the debug log.
        /// </summary>
        private Boolean SetFilterProperty(UInt32 dword)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PROFILE_FILTER, dword);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Profile filter property");
                return false;
            }

            return true;
        }

        private UInt32 GetFilterProperty()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Feature = 0x00;

            // A failed read returns 0, which the accessors read as both filters off, range code 0
            // and the invalid-point filter off.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PROFILE_FILTER, ref Feature);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Profile filter property");
                return 0x00;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Feature;
        }
        #endregion

        #region GetSerialNumber (scanCONTROL)
        private UInt32 GetSerialNumber()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Serialnumber = 0;

            // A failed read returns 0.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SERIAL, ref Serialnumber);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Serial number");
                return 0;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Serialnumber;
        }
        #endregion

        #region GetLLTVersions (scanCONTROL)
        private UInt32[] GetLLTVersions()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 DSP = 0, FPGA1 = 0, FPGA2 = 0;

            // The returned array holds DSP, FPGA1 and FPGA2 in that order; on failure it is empty,
            // so callers must check Length before indexing.
            returnVal = dllAPI.GetLLTVersions(hDevice, ref DSP, ref FPGA1, ref FPGA2);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading firmware version");
                return new uint[0];
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return new UInt32[] { DSP, FPGA1, FPGA2 };
        }
        #endregion

        #region SetInvalidPointsFilter (scanCONTROL)
        private void SetInvalidPointsFilter(Boolean enable)
        {
            // Read-modify-write on bit 11; if the read fails the word starts from 0 and the write
            // then clears the averaging, median and range fields as well.
            UInt32 Feature = GetFilterProperty();
            if ( enable )
                Feature |= (UInt32)0x00000800;
            else
                Feature &= (UInt32)0xFFFFF7FF;

            SetFilterProperty(Feature);
        }
        #endregion

        #region GetInvalidPointsFilter (scanCONTROL)
        private Boolean GetInvalidPointsFilter()
        {
            UInt32 Feature = GetFilterProperty();

            // True only when bit 11 is set.
            return (Feature & (UInt32)0x00000800) == 0x00000800;
        }
        #endregion

        #region GetXRange (scanCONTROL)
        private XRanges GetXRange()
        {
            UInt32 Feature = GetFilterProperty();

            // Bits 4 to 6 shifted down: a word of 0x65 gives 6, which is PLUSMINUS_50. A result of
            // 0 has no enum name and means no range is set.
            return (XRanges)((Feature & (UInt32)0x00000070) >> 4);
        }
        #endregion
        #region SetXRange (scanCONTROL)
        private void SetXRange(XRanges range)
        {
            UInt32 Feature = GetFilterProperty();

            // 0xFFFFFF8F clears bits 4 to 6 before the new code is ORed in, so PLUSMINUS_50 (6)
            // becomes 0x60 and the other fields stay. The code is not masked, so a cast value
            // above 7 would also set bits above bit 6.
            Feature &= (UInt32)0xFFFFFF8F;
            Feature |= (UInt32)range << 4;

            SetFilterProperty(Feature);
        }
        #endregion

        #region GetMedianFilter (scanCONTROL)
        private NumSamples GetMedianFilter()
        {
            UInt32 Feature = GetFilterProperty();

            // Bits 2 to 3 shifted down: a word of 0x08 gives 2, which is SAMPLES_5.
            return (NumSamples)( ( Feature & (UInt32)0x0000000C ) >> 2 );
        }
        #endregion
        #region SetMedianFilter (scanCONTROL)
        private void SetMedianFilter(NumSamples samples)
        {
            UInt32 Feature = GetFilterProperty();

            // Clears bits 2 to 3, then SAMPLES_5 (2) shifted left by two adds 0x08.
            Feature &= (UInt32)0xFFFFFFF3;
            Feature |= (UInt32)samples << 2;

            SetFilterProperty(Feature);
        }
        #endregion

        #region GetAverageFilter (scanCONTROL)
        private NumSamples GetAverageFilter()
        {
            UInt32 Feature = GetFilterProperty();

            // Bits 0 to 1 need no shift.
            return ( (NumSamples)( Feature & (UInt32)0x00000003 ) );
        }

        #endregion
        #region SetAverageFilter (scanCONTROL)
        private void SetAverageFilter(NumSamples samples)
        {
            UInt32 Feature = GetFilterProperty();

            // Clears bits 0 to 1 and ORs in the sample code unshifted.
            Feature &= (UInt32)0xFFFFFFFC;
            Feature |= (UInt32)samples;

            SetFilterProperty(Feature);
        }
        #endregion

        #region GetPacketDelay (scanCONTROL)
        private UInt32 GetPacketDelay()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 Value = 0;

            // A failed read returns 0.
            returnVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PACKET_DELAY, ref Value);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading Packet delay property");
                return 0;
            }

            #region See: return value
            /// <summary>
            /// return value
            /// </summary>
            #endregion
            return Value;
        }
        #endregion
        #region SetPacketDelay (scanCONTROL)
        private void SetPacketDelay(UInt32 time)
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // The delay is sent unmasked as the whole word.
            returnVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PACKET_DELAY, time);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when writing Packet delay property");
                return;
            }
        }
        #endregion

        /// <summary>
        /// Native device handle, where 0 means none exists. ConnectionProcedure creates it, Dispose
        /// deletes it and sets it back to 0, and every wrapper passes it to the driver as is.
        /// </summary>
        UInt32 hDevice = 0;
        /// <summary>
        /// Set only by a successful ConnectionProcedure and cleared only by a successful
        /// Disconnect; Connected and IsAlive return it without asking the device.
        /// </summary>
        Boolean isConnected = false;
        /// <summary>
        /// Resolution cache used by GetResolution and SetResolution, where 0 means empty.
        /// </summary>
        UInt32 resolution = 0;
        /// <summary>
        /// Scanner-type cache used by GetScannerType, where LLT25 means empty.
        /// </summary>
        ScannerType scannerType = ScannerType.LLT25;

        #region CONSTRUCTOR (scanCONTROL) [Hardware connection agent]
        /// <summary>
        /// Allocates nothing native; the driver handle appears on the first connect call.
        /// </summary>
        public scanCONTROL() { }
        #endregion
        
        #region DISPOSE (scanCONTROL::IDisposable) - tear down API overhead
        public void Dispose()
        {
            // Disconnecting first closes the driver link before its device object is deleted;
            // OnMeasureStop and OnClosed handlers may run during this step.
            if( Connected )
                Disconnect();

            dllAPI.DelDevice(hDevice);

            // Resetting to 0 makes a later connect on this object create a fresh handle.
            hDevice = 0;
        }
        #endregion

        #region ConnectETH (scanCONTROL) - Ethernet Connection & Configuration
        /// <param name="IPaddress">
        /// (String) The peer-to-peer communication address. Usually in IPv4 format (192.168.0.1)
        /// </param>
        /// <returns>
        /// Boolean connection state
        /// </returns>
        public bool ConnectETH(String IPaddress)
        {
            // Splitting on '.' must give exactly four numbers. "10.0.41", "10.0.41.68.1" or
            // "10.0.x.68" returns false before the device is touched.
            string[] parts = IPaddress.Split('.');

            // TryParse accepts any unsigned 32-bit number, so octets are not limited to 0 to 255.
            if ( parts.Length != 4 || !parts.All(p => uint.TryParse(p, out _)) )
            {
                Debug.WriteLine("scanCONTROL: Syntax error in IP address");
                return false;
            }

            // Octets pack first-to-last into the high-to-low bytes: octets 1, 2, 3 and 4 give
            // (1<<24)|(2<<16)|(3<<8)|4 = 0x01020304 = 16909060. Nothing masks an octet, so 300 in
            // the third place (300<<8 = 0x12C00) also sets bit 16, which belongs to the second
            // octet.
            UInt32 wIPAddress = ( uint.Parse(parts[0]) << 24 ) |
                        ( uint.Parse(parts[1]) << 16 ) |
                        ( uint.Parse(parts[2]) << 8 ) |
                        ( uint.Parse(parts[3]) );

            return ConnectionProcedure(InterfaceType.INTF_TYPE_ETHERNET, wIPAddress, 0);
        }
        #endregion
        #region ConnectSerial/ConnectFirewire (scanCONTROL)
        /// <param name="portNumber">
        /// integer number of the Port upon which communications are transmitted (COMMn)
        /// </param>
        /// <returns>
        /// [Type: bool] Boolean connection state
        /// </returns>
        public bool ConnectSerial(UInt32 portNumber)
        {
            // The port number becomes nInterface and 115200 the additional parameter.
            return ConnectionProcedure(InterfaceType.INTF_TYPE_SERIAL, portNumber, 115200);
        }

        /// <returns>
        ///	<para>
        ///		[Type: <cref=System.Boolean/>]
        ///	</para>
        /// </returns>
        public bool ConnectFirewire(UInt32 nodeID)
        {
            // The node ID becomes nInterface, with 0 as the additional parameter.
            return ConnectionProcedure(InterfaceType.INTF_TYPE_FIREWIRE, nodeID, 0);
        }
        #endregion
        #region Open (scanCONTROL::Sensor) - See ConnectETH, has hardcoded IP for eth connection
        public void Open()
        {
            // The connect result is dropped, so callers must check Connected or IsAlive
            // afterwards.
            ConnectETH(DEFAULT_IP);
        }
        #endregion
        #region Disconnect (scanCONTROL) - API close subroutine
        public bool Disconnect()
        {
            // Measuring asks the driver before the Connected test, so a running transfer is
            // stopped, and OnMeasureStop raised, even on an object that is then reported as
            // already disconnected.
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            #region See: if measuring then StopMeas
            /// <summary>
            /// if measuring then StopMeas
            /// </summary>
            #endregion
            if ( Measuring )
                StopMeas();

            #region See: not connected..
            /// <summary>
            /// not connected..
            /// </summary>
            #endregion
            if ( !Connected )
            {
                Debug.WriteLine("scanCONTROL: Already disconnected");
                return false;
            }

            // On a driver error isConnected stays true, so the object still reports itself
            // connected and Disconnect can be called again.
            returnVal = dllAPI.Disconnect(hDevice);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " during disconnect");
                return false;
            }

            // Cleared before OnClosed runs, so handlers already see Connected as false.
            isConnected = false;

            #region Fire DisconnectEvent
            /// <summary>
            /// Fire DisconnectEvent
            /// </summary>
            #endregion
            ChangedEventHandler handler = onClosed;
            if ( handler != null )
                handler(this, EventArgs.Empty);
            return true;
        }
        #endregion
        #region Close
        /// <summary>
        /// The result of Disconnect is dropped.
        /// </summary>
        public void Close()
        { Disconnect(); }
        #endregion

        #region StartMeas (scanCONTROL): Begin series of scanCONTROL scans
        public bool StartMeas()
        {
            // Connected is not checked here; the driver's result alone decides success.
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // nEnable 1 starts continuous transfer; StopMeas passes 0 to end it. OnMeasureStart is
            // raised only after the device accepted the start.
            returnVal = dllAPI.TransferProfiles(hDevice, TransferProfileType.NORMAL_TRANSFER, 1);

            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when starting continuous measure");
                return false;
            }

            #region fix a bug ;-), tranfser profile will fire a lot of events in a very short time and somehow
            /// <summary>
            /// fix a bug ;-), tranfser profile will fire a lot of events in a very short time and somehow
            /// the second event call will get no profiles anymore.. strange (if no sleepcall follows a
            /// accidental repetitive continuation of scans) But the Labview enviroment has the same
            /// problems -> Labview crashes..
            /// </summary>
            #endregion
            System.Threading.Thread.Sleep(100);

            #region call all subscribers OnMeasureStart event
            /// <summary>
            /// call all subscribers OnMeasureStart event
            /// </summary>
            #endregion
            ChangedEventHandler handler = onMeasureStart;
            // Handlers run only after the 100 ms pause on the calling thread, so a successful
            // StartMeas blocks at least that long.
            if ( handler != null )
                handler(this, EventArgs.Empty);

            #region Return value normal
            /// <summary>
            /// Return value normal
            /// </summary>
            #endregion
            return true;
        }
        #endregion
        #region StopMeas (scanCONTROL) - Truncate Scanning Series of scanCONTROL object
        public bool StopMeas()
        {
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;

            // Ends the same NORMAL_TRANSFER mode that StartMeas began; on failure OnMeasureStop is
            // not raised and false is returned.
            returnVal = dllAPI.TransferProfiles(hDevice, TransferProfileType.NORMAL_TRANSFER, 0);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( ReturnValues.OK != returnVal )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when stopping continuous measure");
                return false;
            }

            #region also call OnMeasureStop event
            /// <summary>
            /// also call OnMeasureStop event
            /// </summary>
            #endregion
            ChangedEventHandler handler = onMeasureStop;
            if ( handler != null )
                handler(this, EventArgs.Empty);

            return true;
        }
        #endregion  

        #region GetVALUES scanCONTROL - PointCloud Information Interface
        public XZpoint[] GetValues()
        {
            // Pulls the newest profile from the driver and converts it with the conversion flag
            // nConvertToMM set to 1. Both failure paths return null, so callers must test the
            // result before use.
            Int32 returnVal = ReturnValues.NOT_AVAILABLE;
            UInt32 lostProfilesCounter = 0;
            // The buffer holds four bytes per point plus 16: resolution 640 gives 640*4+16 = 2576
            // bytes. Resolution is read several times here and comes from the cache after its
            // first successful read, so the array sizes and the loop bound agree.
            Byte[] profileData = new Byte[this.Resolution * 4 + 16];
            Double[] X = new Double[this.Resolution], Z = new Double[this.Resolution];

            returnVal = dllAPI.GetActualProfile(hDevice, profileData, (UInt32)profileData.GetLength(0), ProfileConfig.PURE_PROFILE, ref lostProfilesCounter);

            #region Fehler?
            // The call's result must equal the full buffer length; any other value, shorter or
            // negative, means no complete profile and the method returns null.
            if ( returnVal != profileData.GetLength(0) )
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when reading actual profile");
                return null;
            }
            #endregion
            #region Fehler?
            // Only the X and Z arrays are filled; reflection 0 and conversion flag 1 are fixed,
            // and DeviceType supplies the scanner model from its cache.
            returnVal = dllAPI.ConvertProfile2Values(hDevice, profileData, this.Resolution, ProfileConfig.PURE_PROFILE, this.DeviceType, 0, 1, null, null, null, X, Z, null, null);

            #region See: Fehler?
            /// <summary>
            /// Fehler?
            /// </summary>
            #endregion
            if ( (returnVal & dllAPI.CONVERT_X) == 0 || (returnVal & dllAPI.CONVERT_Z) == 0 )
            {
                // Reached when either the CONVERT_X or the CONVERT_Z bit is missing from the
                // conversion result.
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " during converting byte data to values");
                return null;
            }

            // One XZpoint per profile position, with index i pairing X[i] and Z[i].
            XZpoint[] plot = new XZpoint[this.Resolution];
            #region See: convert to profile points
            for ( int i = 0; i < this.Resolution; i++ )
                plot[i] = new XZpoint(X[i], Z[i]);
            #endregion

            #region See: OnMeasured -> subscriber sensor listing as a function of each observable lateral instance
            /// <summary>
            /// OnMeasured -> subscriber sensor listing as a function of each observable lateral instance
            /// </summary>
            #endregion
            OnSensorMeasured(plot);
            // The array handed to OnSensorMeasured is the same instance returned here.
            return plot;
            #endregion
        }
        #endregion
        #region IsAlive (scanCONTROL) - Logical Operand for Connection State
        /// <summary>
        /// Returns the local flag only and does not probe the device.
        /// </summary>
        public bool IsAlive() { return Connected; }
        #endregion
        
        #region PROPERTIES (scanCONTROL)

        #region Interface
        /// <returns>
        /// [Type: <cref="MicroEpsilonSC2750.scanCONTROL.InterfaceType"/>]
        /// </returns>
        public InterfaceType Interface
        {
            get { return GetInterfaceType(); }
        }
        #endregion
        #region Resolution
        /// <returns>
        /// System.UInt32 (int primitive) [Number of points per profile]
        /// </returns>
        public uint Resolution
        {
            // Reads come from the cache after the first success; writes go to the driver and
            // update the cache only when it accepts them.
            get { return GetResolution(); }
            set { SetResolution(value); }
        }
        #endregion

        #region PacketDelay
        /// <value>
        ///		<para>Value of type UInt32</para>
        /// </value>
        public uint PacketDelay
        {
            get { return GetPacketDelay(); }
            set { SetPacketDelay(value); }
        }
        #endregion
        #region ScannerType
        /// <value>
        ///		<para>[Type: <see cref="MicroEpsilonSC2750.scanCONTROL.ScannerType"/>]</para>
        /// </value>
        public ScannerType DeviceType
        {
            // Served from the scannerType cache once a non-zero type has been read.
            get { return GetScannerType(); }
        }
        #endregion
        #region DeviceName
        public String DeviceName
        {
            get { return GetDeviceName(); }
        }
        #endregion
        #region ISensor
        public String Name
        {
            // Name and DeviceName both ask the driver on every access.
            get { return GetDeviceName(); }
        }
        #endregion
        #region FirmwareVersions
        /// <value>
        ///		<para>[Type: <see cref="System.UInt32">uint[]</see>]</para>
        /// </value>
        public UInt32[] FirmwareVersions
        {
            // Each access makes a new native query and returns a new array.
            get { return GetLLTVersions(); }
        }
        #endregion
        #region SerialNumber
        /// <value>
        ///		<para>[Type: uint]</para>
        /// </value>
        public UInt32 SerialNumber
        {
            get { return GetSerialNumber(); }
        }
        #endregion
        #region ShutterTime
        /// <value>
        ///		<para>[Type: Value of type uint]</para>
        /// </value>
        public UInt32 ShutterTime
        {
            // The getter returns only the twelve time bits; the setter keeps the auto flag by
            // reading it first.
            get { return GetShutterTime(); }
            set { SetShutterTime(value); }
        }
        #endregion
        #region IdleTime
        /// <value>
        ///		<para>[Type: Value of type uint]</para>
        /// </value>
        public UInt32 IdleTime
        {
            get { return GetIdleTime(); }
            set { SetIdleTime(value); }
        }
        #endregion
        #region AutoShutter
        /// <value>
        ///		<para>[Type: Value of type bool]</para>
        /// </value>
        public Boolean AutoShutter
        {
            // The setter rewrites the time taken from ShutterTime together with the new flag.
            get { return GetAutoShutter(); }
            set { SetAutoShutter(value); }
        }
        #endregion
        #region AmbientLight
        /// <value>
        ///		<para>[Type: Value of type bool]</para>
        /// </value>
        public Boolean AmbientLightSupression
        {
            get { return GetAmbientLight(); }
            set { SetAmbientLight(value); }
        }
        #endregion
        #region VideoFilter
        /// <value>
        ///		<para>[Type: Value of type bool]</para>
        /// </value>
        public Boolean VideoFilter
        {
            get { return GetVideoFilter(); }
            set { SetVideoFilter(value); }
        }
        #endregion

        #region ReflectionThreshold
        /// <value>
        ///		<para>[Type: uint]</para>
        /// </value>
        public uint ReflectionThreshold
        {
            // Limited to 0 to 1023; larger values are cut to their low ten bits when written.
            get { return GetThreshold(); }
            set { SetThreshold(value); }
        }
        #endregion
        #region Connected (scanCONTROL): Connection Flag Property
        public bool Connected
        {
            get { return isConnected; }
        }
        #endregion
        #region Measuring
        /// <value>
        ///		<para>[Type: bool]</para>
        /// </value>
        public Boolean Measuring
        {
            // Queried from the driver on every access, unlike Connected, which is only the local
            // flag.
            get { return dllAPI.IsTransferingProfiles(hDevice) != 0; }
        }
        #endregion
        #region InvalidPointsFilter
        /// <value>
        /// <para>Value of type bool</para>
        /// </value>
        public Boolean InvalidPointsFilter
        {
            get { return GetInvalidPointsFilter(); }
            set { SetInvalidPointsFilter(value); }
        }
        #endregion
        #region LaserPower
        /// <value>
        ///		<para>[Type: <see cref="MicroEpsilonSC2750.scanCONTROL.LaserModes"/>]</para>
        /// </value>
        public LaserModes LaserPower
        {
            get { return GetLaser(); }
            set { SetLaser(value); }
        }
        #endregion
        #region XRange
        /// <value>
        ///		<para>[Type: <see cref="MicroEpsilonSC2750.scanCONTROL.XRanges"/>]</para>
        /// </value>
        public XRanges XRange
        {
            // Range code 0 means none is set; the next connect replaces it with DEFAULT_XRANGE.
            get { return GetXRange(); }
            set { SetXRange(value); }
        }
        #endregion

        #region MedianFilter
        /// <value>
        ///		<para>[Type: <see cref="MicroEpsilonSC2750.scanCONTROL.NumSamples"/>]</para>
        /// </value>
        public NumSamples MedianFilter
        {
            get { return GetMedianFilter(); }
            set { SetMedianFilter(value); }
        }
        #endregion
        #region AverageFilter
        /// <value>
        ///		<para>[Type: <see cref="MicroEpsilonSC2750.scanCONTROL.NumSamples"/>]</para>
        /// </value>
        public NumSamples AverageFilter
        {
            get { return GetAverageFilter(); }
            set { SetAverageFilter(value); }
        }
        #endregion
        #region ISensor
        /// <summary>
        /// Builds a new SensorInformation on each access, which reads every setting from the device
        /// again.
        /// </summary>
        public object Params { get { return new SensorInformation(this); } }
        #endregion

        #endregion

        #region Accumulation (available device link-up)
        /// <param name="interf">
        /// [Type: <cref="MicroEpsilonSC2750.scanCONTROL.InterfaceType"/>]
        /// </param>
        /// <returns>
        /// [Type: <cref="System.String[]"/>]
        /// </returns>
        public static String[] GetAvailableDevices(scanCONTROL.InterfaceType interf)
        {
            // Static scan that needs no connected instance: it creates a temporary device handle
            // of the requested interface kind, asks for up to MAX_INTERFACE_COUNT interfaces, and
            // deletes the handle on both the error and the success path before formatting.
            UInt32[] pInterfaces = new UInt32[MAX_INTERFACE_COUNT];

            UInt32 hTempDevice = dllAPI.CreateLLTDevice(interf);
            if (hTempDevice == 0)
            {
                Debug.WriteLine("scanCONTROL: Error when scanning for connected devices (cannot create device)");
                return new String[0];
            }
            // The result is the number of interfaces found; a negative value is an error code.
            Int32 returnVal = dllAPI.GetDeviceInterfaces(hTempDevice, pInterfaces, pInterfaces.GetLength(0));

            #region handle errors
            /// <summary>
            /// handle errors
            /// </summary>
            #endregion
            if ( returnVal < 0 ) //(!) various error types encoded by value error
            {
                Debug.WriteLine("scanCONTROL: Error " + returnVal.ToString() + " when scanning for connected devices");
                dllAPI.DelDevice(hTempDevice);
                return new String[0];
            }

            dllAPI.DelDevice(hTempDevice);

            #region Convert UInt32 array into human readable string and return in an embedded string array
            /// <summary>
            /// Convert UInt32 array into human readable string and return in an embedded string array
            /// </summary>
            #endregion
            if ( scanCONTROL.InterfaceType.INTF_TYPE_ETHERNET == interf )
            {
                // Addresses unpack high byte first, the reverse of the packing in ConnectETH:
                // 16909060 (0x01020304) gives octets 1, 2, 3 and 4. The top byte needs no mask
                // because shifting a 32-bit unsigned value right by 24 leaves only eight bits.
                // Other interface kinds return the first returnVal values as decimal strings.
                String[] addresses = new String[returnVal];

                for ( Int32 i = 0; i < returnVal; i++ )
                    addresses[i] = ( pInterfaces[i] >> 24 ).ToString() + "." +
                        ( ( pInterfaces[i] >> 16 ) & 0xFF ).ToString() + "." +
                        ( ( pInterfaces[i] >> 8 ) & 0xFF ).ToString() + "." +
                        ( pInterfaces[i] & 0xFF ).ToString();

                return addresses;
            }
            #region other interfaces: plain numbers
            else return Array.ConvertAll<UInt32, String>(pInterfaces.Take(returnVal).ToArray(), (new System.Converter<UInt32, String>(delegate(UInt32 intParameter) { return intParameter.ToString(); })));
            #endregion
        }
        #endregion
    }
    #endregion
}
