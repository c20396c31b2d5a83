/*
 * Drives ScannerLMS400 over a real loopback TCP connection, with the test playing the device. Link
 * accepts the scanner's connection, reads and checks each framed command it sends, and writes
 * framed replies and scan data back. The asserts then check what the scanner decoded into InfoLMS,
 * RawData and XYZData, which events fired, and which messages reached OnException. Replies are
 * handled on the scanner's receiving thread, so tests wait for results with WaitFor, which polls
 * under the Errors lock. The last two tests save and load ScannedData files without a link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ixvalin.Comm.Network;
using Sensors.Scanners;
using Sensors.Scanners.LMS400;
using Xunit;

namespace Tests
{
    public class LMS400Tests
    {
        /// <summary>
        /// The command the scanner sends before each configuration or filter command, as the
        /// expected reads below show.
        /// </summary>
        const string Login = "sMN SetAccessMode 03 F4724744";

        // A ScannerLMS400 on a real TcpSoket, connected to a loopback listener that plays the device.
        sealed class Link : IDisposable
        {
            public readonly ScannerLMS400 Scanner;
            /// <summary>
            /// Filled from the scanner's thread, so every access takes a lock on the list.
            /// </summary>
            public readonly List<string> Errors = new List<string>();
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Socket device;
            readonly NetworkStream stream;

            public Link()
            {
                // The listener must be started before Open so the scanner's connection has
                // somewhere to go; it then waits in the backlog until accepted.
                listener.Start();
                Scanner = new ScannerLMS400(TcpSoket.CreateClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                Scanner.OnException += (s, e) => { lock (Errors) Errors.Add(e.Exception.Message); };
                Scanner.Open();
                var accept = listener.AcceptSocketAsync();
                // Fails after 10 seconds instead of hanging when the scanner never connects.
                Assert.True(accept.Wait(10000));
                device = accept.Result;
                // NoDelay sends small writes at once, which the split-frame test relies on to make
                // the first part arrive as a read of its own.
                device.NoDelay = true;
                // The 10-second read timeout turns a command that never comes into an exception
                // instead of a hang.
                stream = new NetworkStream(device) { ReadTimeout = 10000 };
                // On connecting the scanner sends these two queries; reading them here keeps later
                // reads aligned with the commands each test triggers.
                Assert.Equal(new[] { "sRN DeviceIdent", "sMN GetAccessMode" }, Read(2));
            }

            // Reads commands, checking their framing: four STX, big-endian length, text, XOR checksum.
            public string[] Read(int count)
            {
                return Enumerable.Range(0, count).Select(i =>
                {
                    byte[] head = Bytes(8);
                    Assert.Equal(new byte[] { 2, 2, 2, 2 }, head.Take(4));
                    // The length is bytes 4 to 7, most significant first; for "sAN GetAccessMode
                    // 03" they are 0,0,0,20.
                    byte[] p = Bytes((head[4] << 24) | (head[5] << 16) | (head[6] << 8) | head[7]);
                    // The checksum is the XOR of the payload bytes only, not the header.
                    Assert.Equal(Crc(p), Bytes(1)[0]);
                    return Encoding.ASCII.GetString(p);
                }).ToArray();
            }

            /// <summary>
            /// Loops because a socket read may return fewer bytes than asked; a read of 0 means the
            /// connection closed and fails the assert.
            /// </summary>
            byte[] Bytes(int n)
            {
                var b = new byte[n];
                for (int i = 0, r; i < n; i += r)
                    Assert.True((r = stream.Read(b, i, n - i)) > 0);
                return b;
            }

            public void Send(params byte[][] frames) { foreach (var f in frames) device.Send(f); }
            public void Reply(string text) { Send(Frame(text)); }
            /// <summary>
            /// Polls for up to 10 seconds, taking the Errors lock for each check so done() can read
            /// Errors while the scanner's thread adds to it.
            /// </summary>
            public void WaitFor(Func<bool> done) { Assert.True(SpinWait.SpinUntil(() => { lock (Errors) return done(); }, 10000)); }
            /// <summary>
            /// The scanner is disposed first, then the device socket and listener.
            /// </summary>
            public void Dispose() { Scanner.Dispose(); device.Close(); listener.Stop(); }
        }

        /// <summary>
        /// XOR of all bytes, 0 for an empty payload.
        /// </summary>
        static byte Crc(byte[] p) { return p.Aggregate((byte)0, (c, b) => (byte)(c ^ b)); }
        /// <summary>
        /// Builds the layout Read checks; a nonzero crcFlip is XORed into the checksum so the frame
        /// arrives damaged.
        /// </summary>
        static byte[] Frame(byte[] p, int crcFlip = 0)
        {
            return new byte[] { 2, 2, 2, 2, (byte)(p.Length >> 24), (byte)(p.Length >> 16), (byte)(p.Length >> 8), (byte)p.Length }
                .Concat(p).Concat(new[] { (byte)(Crc(p) ^ crcFlip) }).ToArray();
        }
        static byte[] Frame(string text, int crcFlip = 0) { return Frame(Encoding.ASCII.GetBytes(text), crcFlip); }

        [Fact]
        public void RepliesAreJoinedAcrossReadsDroppedOnBadChecksumAndHandledWhenTogether()
        {
            using (var l = new Link())
            {
                byte[] f = Frame("sAN GetAccessMode 03");
                // The split at 10 bytes leaves the 8-byte header and 2 payload bytes in the first
                // part, so the scanner has to join the rest from a later read.
                l.Send(f.Take(10).ToArray());
                Thread.Sleep(100); // lets the first part arrive as a read of its own
                l.Send(f.Skip(10).ToArray());
                l.WaitFor(() => l.Scanner.InfoLMS.UserLevel == ScannerLMS400.EUserLevel.AuthorisedClient);
                // A flip of 1 damages only the checksum; the frame must be dropped with an error,
                // leaving the user level unchanged.
                l.Send(Frame("sAN GetAccessMode 01", 1));
                l.WaitFor(() => l.Errors.Count == 1);
                Assert.Equal("Damaged data frame received!", l.Errors[0]);
                Assert.Equal(ScannerLMS400.EUserLevel.AuthorisedClient, l.Scanner.InfoLMS.UserLevel);
                // Two frames in one send must both be handled, the second here setting Name and a
                // firmware date taken from after the hyphen.
                l.Send(Frame("sAN GetAccessMode 02").Concat(Frame("sRA DeviceIdent 6 LMS400 12 1.0-20240101")).ToArray());
                l.WaitFor(() => l.Scanner.Name == "LMS400");
                Assert.Equal(ScannerLMS400.EUserLevel.MaintenancePersonnel, l.Scanner.InfoLMS.UserLevel);
                Assert.Equal("20240101", l.Scanner.InfoLMS.FirmwareDate);
                Assert.Single(l.Errors);
            }
        }

        [Fact]
        public void RepliesTooShortForTheirHandlerAreDroppedAndTheNextOnesHandled()
        {
            using (var l = new Link())
            {
                // The first reply lacks its level and the second lacks a date; each must give one
                // error and leave the third reply to be handled.
                l.Reply("sAN GetAccessMode");
                l.Reply("sRA DeviceIdent 6 LMS400 12 1.0");
                l.Reply("sAN GetAccessMode 02");
                l.WaitFor(() => l.Scanner.InfoLMS.UserLevel == ScannerLMS400.EUserLevel.MaintenancePersonnel);
                Assert.Equal(2, l.Errors.Count);
            }
        }

        [Theory]
        [InlineData(0x20)]
        [InlineData(0x21)]
        [InlineData(0x22)]
        public void ScanFramesBecomeRawAndXYZData(int type)
        {
            // The middle distance, 500, is at the limit the XYZ check below maps to zero.
            ushort[] dist = { 1000, 500, 2000 };
            byte[] rem = { 10, 20, 30 };
            // Payload sizes follow the point layout: from offset 20, three points of 3 bytes
            // (distance and remission) give 29, of 2 bytes (distance at 20) give 26, and of 1 byte
            // (remission at 22) give 25.
            var p = new byte[type == 0x22 ? 25 : type == 0x21 ? 26 : 29];
            BitConverter.GetBytes((ushort)type).CopyTo(p, 0);
            // The start angle 600000 and step 2500 are in units of 1/10000 degree: 60 degrees and
            // 0.25 degrees, as the XYZ check uses.
            BitConverter.GetBytes(600000).CopyTo(p, 4);
            BitConverter.GetBytes((ushort)2500).CopyTo(p, 8);
            // Offset 10 holds the point count, 3, and offset 12 the scan frequency, 300.
            BitConverter.GetBytes((ushort)3).CopyTo(p, 10);
            BitConverter.GetBytes((ushort)300).CopyTo(p, 12);
            for (int i = 0; i < 3; i++)
                if (type == 0x22)
                    p[22 + i] = rem[i];
                else if (type == 0x21)
                    BitConverter.GetBytes(dist[i]).CopyTo(p, 20 + 2 * i);
                else
                {
                    BitConverter.GetBytes(dist[i]).CopyTo(p, 20 + 3 * i);
                    p[22 + 3 * i] = rem[i];
                }
            using (var l = new Link())
            {
                int measured = 0;
                l.Scanner.OnMeasured += (s, e) => measured++;
                // A 21-byte payload has room for only part of three points, so it must be dropped
                // with an error while the full frame after it is measured.
                l.Send(Frame(p.Take(21).ToArray()), Frame(p)); // the first is too short for its three values
                l.WaitFor(() => measured == 1);
                Assert.Equal(new[] { "Damaged data frame received!" }, l.Errors);
                var raw = l.Scanner.RawData;
                Assert.Equal((ScannerLMS400.EMeasuredData)type, raw.TypeOfData);
                // Angles grow by the step: 600000, 602500, 605000.
                Assert.Equal(new[] { 600000, 602500, 605000 }, raw.RawPoints.Select(q => q.Angle));
                // A field absent from the frame type must read as zero.
                Assert.Equal(type == 0x22 ? new ushort[3] : dist, raw.RawPoints.Select(q => q.Distance));
                Assert.Equal(type == 0x21 ? new byte[3] : rem, raw.RawPoints.Select(q => q.Remission));
                var xyz = l.Scanner.XYZData;
                Assert.Equal(300, xyz.ScanFrequency);
                for (int i = 0; i < 3; i++)
                {
                    // d is 0 when the frame has no distance or the distance is 500 or less; for i
                    // = 0, 1000 at 60 degrees gives X = -500 and Y about 866.03.
                    double a = (60 + i * 0.25) * Math.PI / 180, d = type == 0x22 || dist[i] <= 500 ? 0 : dist[i];
                    Assert.Equal(-d * Math.Cos(a), xyz.XYZPoints[i].X, 0.01);
                    Assert.Equal(d * Math.Sin(a), xyz.XYZPoints[i].Y, 0.01);
                    Assert.Equal(0, xyz.XYZPoints[i].Z);
                }
                // With no configuration known, frequency and resolution are taken from the frame.
                Assert.Equal(300f, l.Scanner.InfoLMS.ScanningFrequency);
                Assert.Equal(0.25f, l.Scanner.InfoLMS.AngularResolution);
            }
        }

        [Fact]
        public void ConfigurationLogsInSendsAndDecodesRepliesAndErrors()
        {
            using (var l = new Link())
            {
                var changed = new List<ScannerLMS400.ParametersEventArgs>();
                l.Scanner.OnParametersChanged += (s, e) => { lock (changed) changed.Add(e); };
                // With nobody logged in, the first configuration call must send Login before its
                // command.
                l.Reply("sAN GetAccessMode 00");
                l.WaitFor(() => l.Scanner.InfoLMS.UserLevel == ScannerLMS400.EUserLevel.NobodyLoggedIn);
                l.Scanner.ConfigByFreqAndAng(500, 0.25f);
                // Start and end angles not given are sent as +55.0 and +70.0.
                Assert.Equal(new[] { Login, "sMN mSCsetscanconfig +500 +0.25 +55.0 +70.0" }, l.Read(2));
                // Neither of these two calls sends Login again, so only two commands are read.
                l.Scanner.ConfigByFreq(300, ScannerLMS400.ERoughAngularValue.Fine, 60, 40);
                l.Scanner.ConfigByAng(ScannerLMS400.ERoughFrequency.Slow, 0.1f);
                Assert.Equal(new[] { "sMN mSCconfigbyfreq 02 B21ACE26 +300 02 +60.0 +40.0", "sMN mSCconfigbyang 02 B21ACE26 +0.1000 02 +55.0 +70.0" }, l.Read(2));

                // The test expects this reply to raise one OnParametersChanged with 500, 0.25 and
                // quality 100, and to update InfoLMS.
                l.Reply("sAN mSCsetscanconfig 00000000 43FA0000 3E800000 64");
                l.WaitFor(() => { lock (changed) return changed.Count == 1; });
                Assert.Equal(new object[] { 500f, 0.25f, (byte)100 }, new object[] { changed[0].ScanningFrequency, changed[0].AngularResolution, changed[0].ValueQuality });
                Assert.Equal(0.25f, l.Scanner.InfoLMS.AngularResolution);
                // Each of these error replies must reach OnException with its own message and
                // raise no OnParametersChanged.
                l.Reply("sAN mSCsetscanconfig 0000CE07");
                l.Reply("sAN mSCconfigbyfreq 00000001");
                l.WaitFor(() => l.Errors.Count == 2);
                Assert.StartsWith("Unreachable scanning frequency", l.Errors[0]);
                Assert.StartsWith("Error while configuring", l.Errors[1]);
                Assert.Single(changed);
            }
        }

        [Fact]
        public void ArgumentsOutOfRangeRaiseOnExceptionAndSendNothing()
        {
            // Each call passes one value just outside what the scanner accepts, such as 199 where
            // 500 works; each must raise exactly one OnException.
            var calls = new List<Action<ScannerLMS400>>
            {
                s => s.ConfigByFreqAndAng(199, 0.25f), s => s.ConfigByFreqAndAng(500, 1.1f), s => s.ConfigByFreqAndAng(500, 0.25f, 54),
                s => s.ConfigByFreqAndAng(500, 0.25f, 60, 66), s => s.ConfigByFreq(501, ScannerLMS400.ERoughAngularValue.Fine),
                s => s.ConfigByAng(ScannerLMS400.ERoughFrequency.Fast, 0.09f), s => s.EnableRangeFilter(699, 2000),
                s => s.EnableRangeFilter(1500, 1400), s => s.EnableMeanFilter(201), s => s.Synchronize(ScannerLMS400.ESyncMode.Master, 61),
                s => s.SingleMeas(11),
            };
            using (var l = new Link())
            {
                foreach (var call in calls)
                    call(l.Scanner);
                Assert.Equal(calls.Count, l.Errors.Count);
                l.Scanner.StopMeas();
                // StopMeas is the only command read, which shows none of the rejected calls wrote
                // anything and that StopMeas sends no Login.
                Assert.Equal(new[] { "sMN mLRstopdata" }, l.Read(1));
            }
        }

        [Fact]
        public void FilterMasksFollowTheConfirmedStateWhichChangesOnlyOnConfirmation()
        {
            using (var l = new Link())
            {
                int changed = 0;
                l.Scanner.OnFilterChanged += (s, e) => changed++;
                // Every filter command below is preceded by Login, and FLsel carries a mask of the
                // filters to be on.
                l.Scanner.EnableMedianFilter();
                Assert.Equal(new[] { Login, "sWN FLsel +1" }, l.Read(2));
                // The confirmed state changes only when the matching reply arrives, not when the
                // command is sent.
                Assert.False(l.Scanner.InfoLMS.Filters.MedianFilterEnabled);
                l.Reply("sWA FLsel");
                l.WaitFor(() => changed == 1);
                Assert.True(l.Scanner.InfoLMS.Filters.MedianFilterEnabled);

                l.Scanner.EnableRangeFilter(1500, 2500);
                // Mask 5 is the confirmed median bit 1 plus the range bit 4.
                Assert.Equal(new[] { Login, "sWN FLrang +1500.0000 +2500.0000", "sWN FLsel +5" }, l.Read(3));
                // An error reply must give the user-level message and leave the range filter off.
                l.Reply("sFA FFC8");
                l.WaitFor(() => l.Errors.Count == 1);
                Assert.Equal("User level too low.", l.Errors[0]);
                Assert.False(l.Scanner.InfoLMS.Filters.RangeFilterEnabled);

                l.Scanner.EnableMeanFilter(200);
                // Mask 9 is median 1 plus mean 8; the refused range bit is not included, and two
                // FLmean writes precede FLsel.
                Assert.Equal(new[] { Login, "sWN FLmean 0 00FF", "sWN FLmean 0 00C8", "sWN FLsel +9" }, l.Read(4));
                l.Reply("sWA FLsel");
                l.WaitFor(() => changed == 2);
                var f = l.Scanner.InfoLMS.Filters;
                Assert.Equal(new[] { true, false, false, true }, new[] { f.MedianFilterEnabled, f.EdgeFilterEnabled, f.RangeFilterEnabled, f.MeanFilterEnabled });
                l.Scanner.DisableMedianFilter();
                // Disabling median leaves mean alone: mask 8.
                Assert.Equal(new[] { Login, "sWN FLsel +8" }, l.Read(2));
            }
        }

        [Theory]
        [InlineData("x;y;z;w")] // was read as an old-format row and refused
        [InlineData("x;y;z;w;v")] // was read as a data row
        public void ScannedDataCommentWithSemicolonsLoadsBack(string comment)
        {
            string file = Path.GetTempFileName();
            var d = new ScannedData(1) { Comment = comment };
            d.Points[0] = new ScannedDataPoint(1, 2, 3, 4, 5);
            d.SaveToFile(file);
            var loaded = ScannedData.LoadFromFile(file);
            File.Delete(file);
            Assert.Equal(comment, loaded.Comment);
            // Assert.Single checks exactly one point loaded and returns it; points are compared
            // through their text form.
            Assert.Equal(d.Points[0].ToString(), Assert.Single(loaded.Points).ToString());
        }

        [Fact]
        public void ScannedDataSavesAndLoadsWhateverTheCulture()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting uses a comma as decimal separator, so a file written or read
                // with the current culture's number format would not load back.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var d = new ScannedData(2) { Comment = "wall = flat", Time = new DateTime(2020, 5, 6, 7, 8, 9, 10) };
                d.Points[0] = new ScannedDataPoint(1.5f, -2.25f, 3, 0.5f, 0.75f);
                d.Points[1] = new ScannedDataPoint(-1000.125f, 0, 0, 1, 1);
                d.SaveToFile(Path.Combine(dir, "plain.scan"));
                // After this save, FileName is this later path, whose name carries a time of the
                // form Scan-yyyyMMdd-HHmmss-fff.
                d.SaveToFile(Path.Combine(dir, "Scan-20240102-030405-678.scan"));
                var plain = ScannedData.LoadFromFile(Path.Combine(dir, "plain.scan"));
                Assert.Equal("wall = flat", plain.Comment);
                Assert.Equal(d.Time, plain.Time);
                Assert.Equal(d.Points.Select(p => p.ToString()), plain.Points.Select(p => p.ToString()));
                // A time in the file name wins over the Time line.
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, 678), ScannedData.LoadFromFile(d.FileName).Time);
                // A four-field row must be refused; Assert.Throws requires the thrown type to be
                // exactly Exception.
                File.WriteAllText(d.FileName, "1;2;3;4\n");
                Assert.Throws<Exception>(() => ScannedData.LoadFromFile(d.FileName));
            }
            finally
            {
                // Restores the culture and removes the directory even when an assert fails.
                Thread.CurrentThread.CurrentCulture = culture;
                Directory.Delete(dir, true);
            }
        }
    }
}
