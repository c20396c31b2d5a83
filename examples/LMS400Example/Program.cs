/*
 * Connects to the scanner over TCP and walks a fixed sequence of steps: connection, access level,
 * configuration, three scans, stop. Event handlers only set ManualResetEvents, and the main thread
 * waits on each in turn for up to 5 seconds. The third captured scan is then copied into a
 * ScannedData and saved. The shared counter and last scan are written only by the OnMeasured
 * handler and read once the waits are over.
 */
using System;
using System.IO;
using System.Threading;
using Ixvalin.Comm.Network;
using Sensors.Scanners;
using Sensors.Scanners.LMS400;

namespace LMS400Example
{
    /// <summary>
    /// Connects to an LMS400 on 127.0.0.1 (port from the command line, default 2111), configures it,
    /// prints a few scans, stops, saves the last scan and ends.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // A port argument that is not an integer makes int.Parse throw before anything is
            // opened.
            int port = args.Length > 0 ? int.Parse(args[0]) : 2111;
            var scanner = new ScannerLMS400(TcpSoket.CreateClient("127.0.0.1", port));
            var connected = new ManualResetEvent(false);
            var configured = new ManualResetEvent(false);
            var scanned = new ManualResetEvent(false);
            var stopped = new ManualResetEvent(false);
            int scans = 0;
            ScannerLMS400.XYZDataSet last = null;
            scanner.OnException += (s, e) => Console.WriteLine("Scanner: " + e.Exception.Message);
            scanner.OnConnected += (s, e) => connected.Set();
            scanner.OnParametersChanged += (s, e) => configured.Set();
            scanner.OnMeasureStop += (s, e) => stopped.Set();
            scanner.OnMeasured += (s, e) =>
            {
                // Scans that arrive after the third one, until StopMeas takes effect, are ignored,
                // so last stays the third scan.
                if (scans >= 3)
                    return;
                last = scanner.XYZData;
                int n = last.XYZPoints.Count;
                // Prints the points at indexes 0, n/2 and n-1; with 281 points these are 0, 140
                // and 280.
                Console.WriteLine("Scan " + ++scans + ": " + n + " points at " + last.ScanFrequency + " Hz, first " +
                    last.XYZPoints[0] + ", middle " + last.XYZPoints[n / 2] + ", last " + last.XYZPoints[n - 1]);
                if (scans == 3)
                    scanned.Set();
            };

            scanner.Open();
            // The access level arrives just after the connection; configuring needs it to log in.
            if (!connected.WaitOne(5000) || !SpinWait.SpinUntil(() => scanner.InfoLMS.UserLevel != ScannerLMS400.EUserLevel.Unknown, 5000))
            {
                Console.WriteLine("No scanner on 127.0.0.1:" + port);
                scanner.Dispose();
                return 1;
            }
            // 500 Hz at 0.25 degrees; the scanner's answer arrives as OnParametersChanged, which
            // sets configured.
            scanner.ConfigByFreqAndAng(500, 0.25f);
            if (configured.WaitOne(5000))
            {
                Console.WriteLine(scanner.Name + " " + scanner.InfoLMS.FirmwareVersion + ": " + scanner.InfoLMS.ScanningFrequency + " Hz, " + scanner.InfoLMS.AngularResolution + " deg");
                scanner.StartMeas();
                // The results of these waits are not checked: the program stops and saves whatever
                // scan was captured, and last stays null if none arrived.
                scanned.WaitOne(5000);
                scanner.StopMeas();
                stopped.WaitOne(5000);
            }
            if (last != null)
            {
                var data = new ScannedData(last.XYZPoints.Count);
                for (int i = 0; i < data.Points.Length; i++)
                    data.Points[i] = new ScannedDataPoint(last.XYZPoints[i].X, last.XYZPoints[i].Y, last.XYZPoints[i].Z, 1, 1);
                data.Comment = "LMS400 " + last.TypeOfData;
                data.SaveToFile(Path.Combine(Path.GetTempPath(), "LMS400Example.scan"));
                Console.WriteLine("Saved " + data.FileName);
            }
            scanner.Dispose();
            // The exit code is 0 only if at least one scan was captured and saved.
            return last != null ? 0 : 1;
        }
    }
}
