/*
 * Drives a laser line scanner carried by a robot arm: it moves the robot over a TCP link, turns
 * each scanned profile into world coordinates using the last robot pose, and keeps saved profiles
 * in memory. Moves are event driven. After a Go command, the robot's "<Go" reply triggers a
 * position request. The "<CurPosP" reply then stores the pose and, during a point-to-point run,
 * scans, optionally saves and sends the next move. The current profile and the memory list each
 * have their own reader-writer lock. Initialize must run before any movement, because it creates
 * the robot link. Memory can be saved to and loaded from text, exported as a Z grid, cropped by
 * slope and re-projected for a new tool offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sensors.Scanners.MicroEpsilonSC2750;
using EpsonC3Com;
using static EpsonC3Com.RobCoord;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace XNA1
{
    public class Scanner3D
    {
        /// <summary>
        /// One profile sample. Damaged marks a sample with no valid reading; its Point stays at the
        /// origin, and NormalOfPlane and RecalculateMemory skip it.
        /// </summary>
        public class ScanPoint : ICloneable
        {
            public Vector3 Point;
            public bool Damaged;

            public ScanPoint() {
                Point = new Vector3();
                Damaged = false;
            }

            public ScanPoint(bool damaged)
            {
                Point = new Vector3();
                Damaged = damaged;
            }

            public ScanPoint(Vector3 point, bool damaged)
            {
                Point = point;
                Damaged = damaged;
            }

            /// <summary>
            /// Vector3 is a struct, so the copied Point is independent of the original either way;
            /// the clone shares nothing with the source.
            /// </summary>
            public Object Clone()
            {
                return new ScanPoint(new Vector3(Point.X, Point.Y, Point.Z), Damaged);
            }
        }

        /// <summary>
        /// A robot pose: x, y, z translation and u, v, w angles in degrees (the transforms pass
        /// them to ToRadians, with u about Z, v about Y and w about X). saveBeforeMove, when this
        /// point is next in a PTP run, saves the profile scanned at the current pose before moving
        /// here.
        /// </summary>
        public class TrajectoryPoint : ICloneable
        {
            public float x, y, z;
            public float u, v, w;
            public bool saveBeforeMove;

            public TrajectoryPoint() {
                x = 0;
                y = 0;
                z = 0;
                u = 0;
                v = 0;
                w = 0;
                saveBeforeMove = false;
            }

            /// <summary>
            /// A call with no arguments binds to the parameterless constructor above; both give the
            /// same all-zero pose.
            /// </summary>
            public TrajectoryPoint(float X = 0, float Y = 0, float Z = 0, 
                                   float U = 0, float V = 0, float W = 0, 
                                   bool SaveBeforeMove = false) {
                x = X;
                y = Y;
                z = Z;
                u = U;
                v = V;
                w = W;
                saveBeforeMove = SaveBeforeMove;
            }

            public Object Clone()
            {
                return new TrajectoryPoint(x, y, z, u, v, w, saveBeforeMove);
            }
        }

        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when a PTP run's list is used up, on whichever thread called PTPGoToNextPoint:
        /// the GoPTP caller or the robot's DataRead handler.
        /// </summary>
        public event ChangedEventHandler OnPTPEnd;

        // TCP-IP and other constants
        private static readonly string SCANNER_IP = Environment.GetEnvironmentVariable("SCANNER_IP") ?? "10.0.41.68";
        private static readonly string ROBOT_IP   = Environment.GetEnvironmentVariable("ROBOT_IP") ?? "10.0.41.10";
        private const int    ROBOT_PORT          = 2000;
        /// <summary>
        /// Multiple of the mean absolute Z step that a single step must exceed to count as an
        /// object edge in CroppingPlane.
        /// </summary>
        private const float  CAL_OBJECT_STEEP    = 2;
        /// <summary>
        /// Pose sent after connecting; Calibrate starts and ends its run at the same pose.
        /// </summary>
        private readonly XYZ INIT_POSITION       = new XYZ(50, 540, 440, 0, 0, -90);
        /// <summary>
        /// Registered on the robot as tool 1 and used as the base offset by the RecalculateMemory
        /// overload that takes a difference.
        /// </summary>
        private readonly XYZ SCANNER_DIMENSIONS  = new XYZ(-0.5, 43, 25.5, 0, -0.5, 0.5);
        /// <summary>
        /// Applied to each scanner point before the robot pose in UpdateProfile; with all fields
        /// zero that step is the identity.
        /// </summary>
        private readonly TrajectoryPoint SCANNER_CORRECTION = new TrajectoryPoint(0, 0, 0, 0, 0, 0, false);

        // objects for working with 3D scanner
        private TcpC3Com Robot;
        /// <summary>
        /// Created with the object; it only connects in InitScanner.
        /// </summary>
        private scanCONTROL Scan = new scanCONTROL();

        // robot position storage
        float realX, realY, realZ;
        /// <summary>
        /// Last pose read from the robot by ReadRobot, or moved ahead by GoToDiff; UpdateProfile
        /// uses it as the scanner-to-world pose.
        /// </summary>
        float realU, realV, realW;

        // simulation boolean
        private bool SIMULATE = false;

        // PTP movement trajectory and metadata storage
        private List<TrajectoryPoint> PTPtrajectory = null;
        /// <summary>
        /// True while a PTP list is running; it makes GoPTP reject new lists and stops
        /// UpdateActualProfile from scanning.
        /// </summary>
        private bool PTPrunning = false;

        // storage for scanning profile (actual and memorized values)
        private List<ScanPoint> actualProfile = null;
        /// <summary>
        /// Public and also returned live by Memory; outside readers should hold MemoryLock while
        /// reading it.
        /// </summary>
        public List<List<ScanPoint>> memoryProfile = null;
        private ReaderWriterLockSlim actualProfile_lock = null;
        /// <summary>
        /// Created with the default no-recursion policy, so a thread that already holds one of
        /// these locks cannot enter it again.
        /// </summary>
        private ReaderWriterLockSlim memoryProfile_lock = null;

        // storage for scanning settings and output string
        private string paramText = "";

        /// <summary>
        /// The invariant culture is set only on the constructing thread. On that thread, the plain
        /// float.Parse and ToString calls in GoPTP, SaveMemoryToFile and LoadMemoryFromFile use '.'
        /// as the decimal mark.
        /// </summary>
        public Scanner3D() {
            actualProfile = new List<ScanPoint>();
            actualProfile_lock = new ReaderWriterLockSlim();

            memoryProfile = new List<List<ScanPoint>>();
            memoryProfile_lock = new ReaderWriterLockSlim();

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // ---- GET ---- //
        public List<ScanPoint> ActualProfile { get { return actualProfile; } }
        /// <summary>
        /// Returns the live list, not a copy; after Calibration_Step2 replaces memoryProfile,
        /// earlier references still point to the old list.
        /// </summary>
        public List<List<ScanPoint>> Memory { get { return memoryProfile; } }
        public string OutputText { get { return paramText; } }
        public float X { get { return realX; } }
        public float Y { get { return realY; } }
        public float Z { get { return realZ; } }
        public float U { get { return realU; } }
        public float V { get { return realV; } }
        public float W { get { return realW; } }
        public XYZ InitialPosition { get { return INIT_POSITION; } }

        // ---- INIT / RECONNECT / TERMINATE ---- //
        public void Initialize() {
            // In simulation nothing connects and Robot stays null, so the movement methods cannot
            // be used.
            if (!SIMULATE) {
                InitRobot();
                InitScanner();
            }
        }

        /// <summary>
        /// Re-sends init and tool setup over the existing connection, so Initialize must have
        /// created Robot first.
        /// </summary>
        public void Reconnect() {
            ConnectRobot();
        }

        /// <summary>
        /// The scanner is shut down and disconnected before the robot link is closed.
        /// </summary>
        public void Terminate() {
            if (!SIMULATE) {
                EndScanner();
                Robot.Close();
            }
        }

        // ---- ROBOT MOVEMENT ---- //
        public void GoTo(float x, float y, float z, float u, float v, float w) {
            // The stored pose is not changed here; it only updates when the robot reports its
            // position after the move.
            Robot.SendGo(new XYZ(x, y, z, u, v, w));
        }

        public void GoTo(TrajectoryPoint position) {
            Robot.SendGo(new XYZ(position.x, position.y, position.z, 
                                 position.u, position.v, position.w));
        }

        /// <summary>
        /// Adds the offsets to the stored pose and sends the sum as an absolute target. For
        /// example, with realY = 540, GoToDiff(Y: -2) stores 538 and sends Y = 538 before the robot
        /// confirms.
        /// </summary>
        public void GoToDiff(float X = 0, float Y = 0, float Z = 0,
                             float U = 0, float V = 0, float W = 0) {
            realX += X;
            realY += Y;
            realZ += Z;
            realU += U;
            realV += V;
            realW += W;
            Robot.SendGo(new XYZ(realX, realY, realZ, realU, realV, realW));
        }

        // ---- SCANNING AND SCANNER CONTROL ---- //
        public void UpdateActualProfile() {
            // Skipped during a PTP run, because PTPGoToNextPoint scans at each stop itself, so the
            // profile always matches the pose it is transformed with.
            if (!SIMULATE) {
                if (!PTPrunning) UpdateProfile();
            }
        }

        // ---- "PARALLEL" MOVEMENT ---- //
        public bool GoPTP(List<TrajectoryPoint> points)
        {
            if (PTPrunning)
            {
                Debug.WriteLine("3D Scanner: PTP operation running, new PTP list rejected.");
                return false;
            }
            // The list is copied so that RemoveAt during the run leaves the caller's list intact;
            // the TrajectoryPoint objects are still shared.
            PTPtrajectory = new List<TrajectoryPoint>(points);
            PTPrunning = true;
            // Only the first move is sent here; each later one is sent from Robot_DataRead once
            // the robot has reported its position.
            PTPGoToNextPoint();
            return true;
        }

        /// <summary>
        /// Expects one pose per line as seven space-separated fields, x y z u v w and a bool, for
        /// example "50 540 440 0 0 -90 True". One line with the wrong field count aborts the whole
        /// file, and a value that cannot be parsed throws.
        /// </summary>
        public bool GoPTP(string filename) {
            if (!File.Exists(filename))
            {
                Debug.WriteLine("3D Scanner: PTP list error, file not found.");
                return false;
            }

            List<TrajectoryPoint> list = new List<TrajectoryPoint>();
            string line;
            StreamReader file = new StreamReader(filename);

            while ((line = file.ReadLine()) != null)
            {
                string[] arr = line.Split(' ');
                // Split(' ') keeps empty fields, so a double or trailing space raises the count
                // above seven and rejects the file.
                if (arr.Length != 7)
                {
                    Debug.WriteLine("3D Scanner: PTP list error, wrong file structure.");
                    file.Close();
                    return false;
                }

                list.Add(new TrajectoryPoint(
                    float.Parse(arr[0]), float.Parse(arr[1]), float.Parse(arr[2]),
                    float.Parse(arr[3]), float.Parse(arr[4]), float.Parse(arr[5]),
                    Boolean.Parse(arr[6])));
            }

            file.Close();
            return GoPTP(list);
        }

        // ---- LOCKS ---- //
        public void ActualProfileLock() {
            // These only take read locks; each Lock call must be matched by its Unlock on the same
            // thread.
            actualProfile_lock.EnterReadLock();
        }
        
        public void ActualProfileUnlock() {
            actualProfile_lock.ExitReadLock();
        }

        public void MemoryLock() {
            memoryProfile_lock.EnterReadLock();
        }

        public void MemoryUnlock() {
            memoryProfile_lock.ExitReadLock();
        }

        // ---- PRIVATE INTERNAL METHODS ---- //
        private void InitScanner()
        {
            // initiate connection
            Scan.ConnectETH(SCANNER_IP);

            // setup scanner params
            Scan.LaserPower         = Sensors.Scanners.MicroEpsilonSC2750.scanCONTROL.LaserModes.FULL;
            Scan.Resolution         = 640; // 1/2, 1/4, 1/8, 1/32
            Scan.IdleTime           = 2200; // min 30 (set = IdleTime + 150)
            Scan.ShutterTime        = 100; // 2 to 10000 µs
            Scan.ReflectionThreshold = 128; // 0 to 4095
            Scan.InvalidPointsFilter = true; // allow measurement values that deviate by more than 2000 digits from the previous value to be filtered
            Scan.AutoShutter         = false; // determine exposure time and intensity automatically
            Scan.XRange = Sensors.Scanners.MicroEpsilonSC2750.scanCONTROL.XRanges.PLUSMINUS_50; // 25, 50, 100, 200 mm, FOV 64, 112, 220, 448 mm
            Scan.MedianFilter = scanCONTROL.NumSamples.SAMPLES_7; // use 0, 3, 5, 7, 9, 11 samples for filtering points along Z axis
            Scan.AverageFilter = scanCONTROL.NumSamples.SAMPLES_7; // use 0, 3, 5, 7, 9, 11 samples for filtering points along X axis

            // start scannning
            Scan.StartMeas();
            // Builds the summary shown through OutputText from values read back from the scanner
            // after setup.
            paramText = "scanCONTROL: threshold = " + Scan.ReflectionThreshold + ", shutter = " + Scan.ShutterTime + " (" + (Scan.AutoShutter ? "AUTO" : "MAN") + "), idle = " + Scan.IdleTime;
        }

        /// <summary>
        /// The laser is switched off before measuring stops and the link is dropped.
        /// </summary>
        private void EndScanner() {
            Scan.LaserPower = Sensors.Scanners.MicroEpsilonSC2750.scanCONTROL.LaserModes.OFF;
            Scan.StopMeas();
            Scan.Disconnect();
        }

        /// <summary>
        /// Rebuilds actualProfile with exactly one ScanPoint per scanner value, in the same order,
        /// so an index means the same position along the line in every profile. If the scanner
        /// returns null, the previous profile is kept.
        /// </summary>
        private void UpdateProfile() {
            scanCONTROL.XZpoint[] actualValues = Scan.GetValues();

            if (actualValues == null) return;

            // The write lock covers the whole rebuild, so readers never see a half-filled list.
            actualProfile_lock.EnterWriteLock();

            actualProfile.Clear();

            // all points are transformed into the world coordinates
            foreach (scanCONTROL.XZpoint point in actualValues)
            {
                // A Z of 10 or less counts as no reading; the damaged placeholder keeps the point
                // count and order unchanged.
                if (point.Z <= 10)
                {
                    actualProfile.Add(new ScanPoint(true));
                }
                else
                {
                    // Scanner X runs along the laser line and scanner Z (the distance) maps to
                    // local Y, so the profile lies in the scanner's local XY plane.
                    Vector3 localPoint = new Vector3((float)point.X, (float)point.Z, 0);
                    // In XNA, points are row vectors and the leftmost matrix acts first: rotate
                    // about X by w, then about Y by v, then about Z by u, then translate. The
                    // correction is applied first and the robot pose second.
                    Matrix transform = (
                                        Matrix.CreateRotationX(MathHelper.ToRadians(SCANNER_CORRECTION.w))
                                        * Matrix.CreateRotationY(MathHelper.ToRadians(SCANNER_CORRECTION.v))
                                        * Matrix.CreateRotationZ(MathHelper.ToRadians(SCANNER_CORRECTION.u)));
                    transform *= Matrix.CreateTranslation(SCANNER_CORRECTION.x, SCANNER_CORRECTION.y, SCANNER_CORRECTION.z);
                    transform *= (
                                 Matrix.CreateRotationX(MathHelper.ToRadians(realW))
                                 * Matrix.CreateRotationY(MathHelper.ToRadians(realV))
                                 * Matrix.CreateRotationZ(MathHelper.ToRadians(realU)));
                    // For example, with all angles zero and pose (50, 540, 440), the local point
                    // (3, 100, 0) ends up at (53, 640, 440).
                    transform *= Matrix.CreateTranslation(realX, realY, realZ);
                    actualProfile.Add(new ScanPoint(Vector3.Transform(localPoint, transform), false));
                }
            }

            actualProfile_lock.ExitWriteLock();
        }

        /// <summary>
        /// Initializes the robot, defines tool 1 with the scanner offset and selects it; the sleeps
        /// space the three commands apart.
        /// </summary>
        private void ConnectRobot() {
            Robot.SendInit();
            Thread.Sleep(2000);
            Robot.SendToolSet(1, SCANNER_DIMENSIONS);
            Thread.Sleep(500);
            Robot.SendTool(1);
            Thread.Sleep(500);
        }

        /// <summary>
        /// The handler is attached before Connect, so the replies to the commands that follow reach
        /// Robot_DataRead.
        /// </summary>
        private void InitRobot() {
            Robot = new TcpC3Com(ROBOT_IP, ROBOT_PORT);
            Robot.DataRead += new TcpC3Com.DataReadHandler(Robot_DataRead);
            Robot.Connect();
            ConnectRobot();
            // The robot's "<Go" reply to this move starts the first position read-back.
            Robot.SendGo(INIT_POSITION);
        }

        /// <summary>
        /// If no position has been received yet, the stored pose keeps its old values.
        /// </summary>
        private void ReadRobot() {
            if (Robot.RecBlock.ReceivedXYZ != null) {
                realX = (float)Robot.RecBlock.ReceivedXYZ.x.Real;
                realY = (float)Robot.RecBlock.ReceivedXYZ.y.Real;
                realZ = (float)Robot.RecBlock.ReceivedXYZ.z.Real;
                realU = (float)Robot.RecBlock.ReceivedXYZ.u.Real;
                realV = (float)Robot.RecBlock.ReceivedXYZ.v.Real;
                realW = (float)Robot.RecBlock.ReceivedXYZ.w.Real;
            }
        }

        /// <summary>
        /// A two-step handshake: an exact "&lt;Go" reply (move finished) asks for the position, and
        /// a reply starting with "&lt;CurPosP" stores it and, during a PTP run, starts the next
        /// step.
        /// </summary>
        void Robot_DataRead()
        {
            if (Robot.RecBlock.ReceiveData == "<Go")
            {
                Debug.WriteLine("3D Scanner: Moving Finished");
                Robot.UpdatePosition();
            }

            if (Robot.RecBlock.ReceiveData.StartsWith("<CurPosP")) {
                ReadRobot();
                // The next step only starts after the new pose is stored, so the scan in
                // PTPGoToNextPoint uses the pose of the stop just reached.
                if (PTPrunning) PTPGoToNextPoint();
            }
        }

        /// <summary>
        /// Each step scans at the current pose, saves the scan if the next point is flagged, sends
        /// the move and removes that point. Scanning must come before GoTo so the profile matches
        /// the stored pose.
        /// </summary>
        private void PTPGoToNextPoint()
        {
            // An empty list, as an empty PTP file gives, finishes the run at once.
            if (PTPtrajectory.Count <= 0)
            {
                PTPrunning = false;
                if (OnPTPEnd != null) OnPTPEnd(this, EventArgs.Empty);
                return;
            }

            // On the first call, made from GoPTP, the scan uses whatever pose was stored last.
            UpdateProfile();
            if (PTPtrajectory[0].saveBeforeMove) SaveProfile();

            GoTo(PTPtrajectory[0]);
            PTPtrajectory.RemoveAt(0);
            
            // The run ends as soon as the last move is sent, so the pose that move reaches is not
            // scanned and its later "<CurPosP" reply does not continue anything.
            if (PTPtrajectory.Count <= 0) {
                PTPrunning = false;
                if (OnPTPEnd != null) OnPTPEnd(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the unit normal with positive Z. For points on z = 0.5x: a = 0.5, b = 0, length
        /// ≈ 1.118, normal ≈ (-0.447, 0, 0.894). With no undamaged points Average throws; if the
        /// points are collinear in XY, det is 0.
        /// </summary>
        private Vector3 NormalOfPlane(List<List<ScanPoint>> data)
        {
            // least-squares plane z = a*x + b*y + c through the non-damaged points, taken about their mean
            List<Vector3> points = data.SelectMany(profile => profile).Where(point => !point.Damaged).Select(point => point.Point).ToList();
            float meanX = points.Average(point => point.X), meanY = points.Average(point => point.Y), meanZ = points.Average(point => point.Z);
            double sxx = 0, sxy = 0, syy = 0, sxz = 0, syz = 0;
            foreach (Vector3 point in points)
            {
                double x = point.X - meanX, y = point.Y - meanY, z = point.Z - meanZ;
                sxx += x * x; sxy += x * y; syy += y * y; sxz += x * z; syz += y * z;
            }
            // Solves the 2×2 system [sxx sxy; sxy syy]·[a b] = [sxz syz] by Cramer's rule.
            double det = sxx * syy - sxy * sxy;
            double a = (sxz * syy - syz * sxy) / det, b = (syz * sxx - sxz * sxy) / det;
            double length = Math.Sqrt(a * a + b * b + 1);
            return new Vector3((float)(-a / length), (float)(-b / length), (float)(1 / length));
        }

        /// <summary>
        /// Removes the raised object from every profile and keeps the surrounding surface.
        /// </summary>
        private List<List<ScanPoint>> CropToLowerPlane(List<List<ScanPoint>> profiles) {
            return CroppingPlane(profiles, false);
        }

        /// <summary>
        /// Keeps only the part of each profile between the object's edges.
        /// </summary>
        public List<List<ScanPoint>> CropToObject(List<List<ScanPoint>> profiles) {
            return CroppingPlane(profiles, true);
        }

        // function crops undesirable points (toObject = false crops "plane", toObject = true crops "object")
        private List<List<ScanPoint>> CroppingPlane(List<List<ScanPoint>> profiles, bool toObject) {
            // Finds edges from Z steps. The mean absolute step over all profiles is the scale; in
            // each profile the first rise above CAL_OBJECT_STEEP times the mean is start, and the
            // last fall below its negative is end.
            List<List<float>> distances = new List<List<float>>(profiles.Count);

            foreach (List<ScanPoint> profile in profiles) {
                List<float> zSteps = new List<float>(profile.Count);
                zSteps.Add(0);
                // The loop starts at 2, so zSteps[k] holds the Z step from point k to point k+1. With
                // the leading 0, the list is one shorter than the profile, and index k lines up
                // with profile point k. For Z = 5,5,9,9 this gives zSteps = 0,0,4.
                for (int i = 2; i < profile.Count; i++)
                    zSteps.Add(profile[i].Point.Z - profile[i - 1].Point.Z);
                distances.Add(zSteps);
            }

            // The leading zeros count in the mean. For steps 0, 0, 4 alone, the mean is 4/3, the
            // limit is ≈2.67, and the step of 4 at index 2 becomes start. An empty profiles list
            // makes Average throw.
            float average = distances.SelectMany(x => x).Select(x => x > 0 ? x : -x).Average();
            List<List<ScanPoint>> outputProfiles = new List<List<ScanPoint>>(profiles.Count);
            int j;

            for (int i = 0; i < distances.Count; i++)
            {
                // -1 marks "no edge found" and fails the start > 0 && end > 0 test below.
                int start = -1, end = -1;

                for (j = 0; j < distances[i].Count; j++) if (distances[i][j] > (CAL_OBJECT_STEEP * average)) { start = j; break; }
                for (j = distances[i].Count - 1; j >= 0; j--) if (distances[i][j] < (-CAL_OBJECT_STEEP * average)) { end = j; break; }

                if (toObject)
                {
                    // Moves both edges two points inward to drop the slope points. A profile
                    // without both edges is left out, so the output can hold fewer profiles than
                    // the input.
                    if (start < profiles[i].Count - 2) start += 2;
                    if (end > 2) end -= 2;
                    if (start > 0 && end > 0 && start < end) outputProfiles.Add(new List<ScanPoint>(profiles[i].GetRange(start, end - start + 1)));
                }
                else
                {
                    // Widens the cut by two points each way and replaces it with two damaged
                    // placeholders. For example, start 10 and end 20 become 8 and 22, and 15
                    // points are replaced by 2. A profile without both edges is kept whole, so the
                    // profile count never changes.
                    if (start > 2) start -= 2;
                    if (end < profiles[i].Count - 2) end += 2;
                    if (start > 0 && end > 0 && start < end)
                    {
                        List<ScanPoint> croppedProfile = new List<ScanPoint>(profiles[i]);
                        croppedProfile.RemoveRange(start, end - start + 1);
                        croppedProfile.Insert(start, new ScanPoint(true));
                        croppedProfile.Insert(start, new ScanPoint(true));
                        outputProfiles.Add(croppedProfile);
                    }
                    else outputProfiles.Add(new List<ScanPoint>(profiles[i]));
                }

            }

            return outputProfiles;
        }

        /// <summary>
        /// For every sixth point of the first data set, takes the squared distance to the nearest
        /// point anywhere in the second and sums them; lower means a closer match. Damaged points
        /// take part at the origin, and an empty second set adds float.MaxValue for each checked
        /// point.
        /// </summary>
        public float ComputeCorrelation(List<List<ScanPoint>> dataAlongX, List<List<ScanPoint>> dataAlongY)
        {
            float sum = 0;

            for (int i = 0; i < dataAlongX.Count; i++)
                for (int j = 0; j < dataAlongX[i].Count; j += 6)
                {
                    float min = float.MaxValue;
                    foreach (List<ScanPoint> profile in dataAlongY)
                        foreach (ScanPoint point in profile)
                        {
                            float dist = Vector3.DistanceSquared(dataAlongX[i][j].Point, point.Point);
                            if (dist < min) min = dist;
                        }
                    sum += min; 
                }

            return sum;
        }

        /// <summary>
        /// Runs when the calibration run ends, or directly in simulation. It splits memory into
        /// halves, then prints the plane normal of each half after the object is cropped out. With
        /// an odd count, GetRange leaves out the last profile.
        /// </summary>
        private void Calibration_Step2(object sender, EventArgs e)
        {
            if (SIMULATE) LoadMemoryFromFile("calibration");
            else
            {
                // Unsubscribes itself so later PTP runs do not repeat this step; in simulation it
                // was called directly and never subscribed.
                OnPTPEnd -= Calibration_Step2;
                SaveMemoryToFile("calibration");
            }

            MemoryLock();
            List<List<ScanPoint>> dataAlongX = memoryProfile.GetRange(0, memoryProfile.Count / 2);
            List<List<ScanPoint>> dataAlongY = memoryProfile.GetRange(memoryProfile.Count / 2, memoryProfile.Count / 2);
            MemoryUnlock();

            // memoryProfile now refers to a new cropped list; the halves above still hold the
            // uncropped profiles.
            memoryProfile = CropToLowerPlane(memoryProfile);

            Debug.WriteLine("Normal vector 1: [" + NormalOfPlane(CropToLowerPlane(dataAlongX)).X + ", " + NormalOfPlane(CropToLowerPlane(dataAlongX)).Y + ", " + NormalOfPlane(CropToLowerPlane(dataAlongX)).Z + "]");
            Debug.WriteLine("Normal vector 2: [" + NormalOfPlane(CropToLowerPlane(dataAlongY)).X + ", " + NormalOfPlane(CropToLowerPlane(dataAlongY)).Y + ", " + NormalOfPlane(CropToLowerPlane(dataAlongY)).Z + "]");
        }

        // ---- MEMORY MODIFICATION METHODS ---- //
        public void SaveProfile() {
            // Takes the memory lock before the current-profile lock. Only references are copied,
            // but later scans do not alter saved points because UpdateProfile adds new ScanPoint
            // objects instead of editing old ones.
            memoryProfile_lock.EnterWriteLock();
            actualProfile_lock.EnterReadLock();
            memoryProfile.Add(new List<ScanPoint>(actualProfile));
            actualProfile_lock.ExitReadLock();
            memoryProfile_lock.ExitWriteLock();
        }

        /// <summary>
        /// On empty memory, RemoveAt(-1) throws ArgumentOutOfRangeException.
        /// </summary>
        public void DeleteProfile() {
            memoryProfile_lock.EnterWriteLock();
            memoryProfile.RemoveAt(memoryProfile.Count - 1);
            memoryProfile_lock.ExitWriteLock();
        }

        public void ClearMemory() {
            memoryProfile.Clear();
        }

        // ---- FILE OPERATIONS ---- //
        public void SaveMemoryToFile(string filename) {
            // Each profile is written as a line with its point count, then one line per point,
            // "Damaged X Y Z" (for example "False 53 640 440"); LoadMemoryFromFile reads this
            // back.
            StreamWriter file = new StreamWriter(filename);

            memoryProfile_lock.EnterReadLock();

            foreach (List<ScanPoint> prof in memoryProfile) {
                file.WriteLine(prof.Count);
                foreach (ScanPoint point in prof) {
                    file.WriteLine(point.Damaged.ToString() + " " + point.Point.X.ToString() + " " + point.Point.Y.ToString() + " " + point.Point.Z.ToString());
                }
            }

            memoryProfile_lock.ExitReadLock();

            file.Close();
        }

        /// <summary>
        /// Appends to the existing memory instead of replacing it. The lock is taken once per
        /// profile, so readers can see a partly loaded memory. A file that ends inside a profile
        /// makes ReadLine return null and the Split call throw.
        /// </summary>
        public void LoadMemoryFromFile(string filename) {
            string line;
            StreamReader file = new StreamReader(filename);

            while ((line = file.ReadLine()) != null) {
                int size = int.Parse(line);
                List<ScanPoint> prof = new List<ScanPoint>();

                for (int i = 0; i < size; i++) {
                    string[] arr = file.ReadLine().Split(' ');
                    prof.Add(new ScanPoint(new Vector3(
                            float.Parse(arr[1]), float.Parse(arr[2]), float.Parse(arr[3])), Boolean.Parse(arr[0])));
                }

                memoryProfile_lock.EnterWriteLock();
                memoryProfile.Add(prof);
                memoryProfile_lock.ExitWriteLock();
            }

            file.Close();
        }

        /// <summary>
        /// Re-expresses saved points for a changed tool transform. A profile saved before moving to
        /// point i+1 was scanned at point i, so each point whose successor is flagged is kept;
        /// these poses must match the saved profiles one to one.
        /// </summary>
        public void RecalculateMemory(TrajectoryPoint oldTransform, TrajectoryPoint newTransform, List<TrajectoryPoint> trajectory)
        {
            List<TrajectoryPoint> realTrajectory = new List<TrajectoryPoint>();
            for (int i = 0; i < trajectory.Count - 1; i++)
                if (trajectory[i + 1].saveBeforeMove) realTrajectory.Add(trajectory[i]);

            if (realTrajectory.Count != memoryProfile.Count)
                throw new ArgumentException("Trajectory length must be the same as number of saved profiles (" + realTrajectory.Count + "/" + memoryProfile.Count + ")");

            // transform oldTransform
            Matrix oldTrans = Matrix.CreateRotationX(MathHelper.ToRadians(oldTransform.w))
                    * Matrix.CreateRotationY(MathHelper.ToRadians(oldTransform.v))
                    * Matrix.CreateRotationZ(MathHelper.ToRadians(oldTransform.u));
            oldTrans *= Matrix.CreateTranslation(oldTransform.x, oldTransform.y, oldTransform.z);

            // transform newTransform
            Matrix newTrans = Matrix.CreateRotationX(MathHelper.ToRadians(newTransform.w))
                    * Matrix.CreateRotationY(MathHelper.ToRadians(newTransform.v))
                    * Matrix.CreateRotationZ(MathHelper.ToRadians(newTransform.u));
            newTrans *= Matrix.CreateTranslation(newTransform.x, newTransform.y, newTransform.z);

            memoryProfile_lock.EnterWriteLock();
            for (int i = 0; i < memoryProfile.Count; i++)
            {
                // transform of position of scanner into world coordinates
                Matrix trans = Matrix.CreateRotationX(MathHelper.ToRadians(realTrajectory[i].w))
                        * Matrix.CreateRotationY(MathHelper.ToRadians(realTrajectory[i].v))
                        * Matrix.CreateRotationZ(MathHelper.ToRadians(realTrajectory[i].u));
                trans *= Matrix.CreateTranslation(realTrajectory[i].x, realTrajectory[i].y, realTrajectory[i].z);

                // With row vectors: take the point out of the pose frame, apply newTrans, then the
                // inverse of oldTrans, then return it through the same pose. If new equals old,
                // the middle pair cancels and the points stay unchanged.
                Matrix finalTransform = Matrix.Invert(trans) * newTrans * Matrix.Invert(oldTrans) * trans;

                // Damaged points are left at the origin.
                for (int j = 0; j < memoryProfile[i].Count; j++)
                    if (!memoryProfile[i][j].Damaged)
                    {
                        memoryProfile[i][j].Point = Vector3.Transform(memoryProfile[i][j].Point, finalTransform);
                    }
            }
            memoryProfile_lock.ExitWriteLock();
        }

        /// <summary>
        /// Old transform is SCANNER_DIMENSIONS and new is SCANNER_DIMENSIONS plus TransformDiff
        /// field by field; for example, a diff with z = 1 turns 25.5 into 26.5. A zero diff leaves
        /// memory unchanged.
        /// </summary>
        public void RecalculateMemory(TrajectoryPoint TransformDiff, List<TrajectoryPoint> trajectory)
        {
            // SCANNER_DIMENSIONS is in robot coordinates so must be transformed
            RecalculateMemory(
                            new TrajectoryPoint((float)SCANNER_DIMENSIONS.x.Real, (float)SCANNER_DIMENSIONS.y.Real, (float)SCANNER_DIMENSIONS.z.Real,
                                                (float)SCANNER_DIMENSIONS.u.Real, (float)SCANNER_DIMENSIONS.v.Real, (float)SCANNER_DIMENSIONS.w.Real,
                                                false),
                            new TrajectoryPoint((float)SCANNER_DIMENSIONS.x.Real + TransformDiff.x, (float)SCANNER_DIMENSIONS.y.Real + TransformDiff.y, (float)SCANNER_DIMENSIONS.z.Real + TransformDiff.z,
                                                (float)SCANNER_DIMENSIONS.u.Real + TransformDiff.u, (float)SCANNER_DIMENSIONS.v.Real + TransformDiff.v, (float)SCANNER_DIMENSIONS.w.Real + TransformDiff.w,
                                                false),
                            trajectory);
        }

        /// <summary>
        /// Sweeps the scanner along Y at x = 50, then, turned 90° in u, along X at y = 490, and
        /// returns to the start. Traced through PTPGoToNextPoint, the flags save 100 profiles from
        /// the Y sweep and then 100 from the X sweep. If memory starts empty, Calibration_Step2's
        /// halves match the two sweeps.
        /// </summary>
        public void Calibrate()
        {
            if (SIMULATE)
            {
                Calibration_Step2(this, EventArgs.Empty);
            }
            else
            {
                List<TrajectoryPoint> trajectory = new List<TrajectoryPoint>();

                trajectory.Add(new TrajectoryPoint(50, 540, 440, 0, 0, -90, false));
                // 1 mm steps from 538 down to 440; each flag saves the scan taken at the previous
                // stop.
                for (float i = 538; i >= 440; i--) trajectory.Add(new TrajectoryPoint(50, i, 440, 0, 0, -90, true));

                trajectory.Add(new TrajectoryPoint(0, 490, 440, 90, 0, -90, true));
                for (float i = 2; i <= 100; i++) trajectory.Add(new TrajectoryPoint(i, 490, 440, 90, 0, -90, true));

                trajectory.Add(new TrajectoryPoint(50, 540, 440, 0, 0, -90, true));

                GoPTP(trajectory);

                OnPTPEnd += Calibration_Step2;
            }
        }

        // ---- FILE FORMATS FOR EXPORTS ---- //
        public void SaveMemoryTXT(string filename) {
                memoryProfile_lock.EnterReadLock();
                
                // pro TXT format:
                float distX = 0, distY = 0;
                // distance mezi body skenu ve dvou profilech a distance mezi dvěma profily (normálové vzdálenosti)
                for (int i = 1; i < memoryProfile.Count; i++) if (Math.Abs(memoryProfile[i][0].Point.Y - memoryProfile[i - 1][0].Point.Y) > 0) { distY = Math.Abs(memoryProfile[i][0].Point.Y - memoryProfile[i - 1][0].Point.Y); break; }
                distX = Math.Abs(memoryProfile[0][1].Point.X - memoryProfile[0][0].Point.X);

                // Š a D velikost matice v mm pro TXT format
                int biggest = 0;
                int mem_count = memoryProfile.Count;
                for (int i = 0; i < mem_count; i++)
                {
                    if (memoryProfile[i].Count > biggest) biggest = memoryProfile[i].Count;
                }

                // Header: point spacing, profile spacing, longest profile length and profile
                // count, then each profile's Z values in reverse order, padded with zeros to the
                // longest length. For example, profiles of 3 and 5 points give 5 values each, the
                // first ending in two zeros. This needs at least one profile with two points;
                // distY stays 0 if no two profiles differ in the first point's Y.
                TextWriter tw = new StreamWriter(filename);
                tw.WriteLine(distX.ToString(CultureInfo.InvariantCulture));
                tw.WriteLine(distY.ToString(CultureInfo.InvariantCulture));
                tw.WriteLine(biggest.ToString(CultureInfo.InvariantCulture));
                tw.WriteLine(mem_count.ToString(CultureInfo.InvariantCulture));

                for (int i = 0; i < mem_count; i++)
                {
                    //WE MUST REVERSE -> TXT FORMAT
                    for (int j = (memoryProfile[i].Count - 1); j >= 0; j--)
                        tw.WriteLine(memoryProfile[i][j].Point.Z.ToString(CultureInfo.InvariantCulture));
                    for (int j = memoryProfile[i].Count; j < biggest; j++)
                        tw.WriteLine((0).ToString(CultureInfo.InvariantCulture));
                }

                tw.Close();

                memoryProfile_lock.ExitReadLock();
        }
    }
    
}
