// Stand-in for a SICK LMS400 laser scanner on the network, as Sensors.Scanners.LMS400.ScannerLMS400 talks
// to it: listens on 127.0.0.1, unframes each command (four STX bytes, big-endian length, ASCII text, XOR
// checksum), answers it in the same framing, and while measuring sends binary scan frames whose distances
// it computes for each beam angle from a scene.
// Usage: mono LMS400.exe [port (2111)] [wall distance in mm (1500) | scene file of "angle distance" lines]
// A wall stands square to the 90 degree beam; a scene file gives distances (mm) at angles (degrees) that are
// interpolated linearly between its lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LMS400
{
    class Program
    {
        // Passwords of the levels 1..4 as the driver sends them.
        static readonly string[] Passwords = { null, "81BE23AA", "B21ACE26", "F4724744", "81BE23AA" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string Name = "LMS400";
        static readonly string Version = "1.0-" + File.GetLastWriteTime(typeof(Program).Assembly.Location).ToString("yyyyMMdd");

        static double wall = 1500;
        static double[][] scene;
        static int level, dataType = 0x21, scansLeft; // scansLeft: -1 continuous, n > 0 triggered scans to send
        static double freq = 500, res = 0.25, start = 55, width = 70;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2111;
            if (args.Length > 1 && !double.TryParse(args[1], NumberStyles.Float, Inv, out wall))
                scene = File.ReadAllLines(args[1]).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    .Where(w => w.Length == 2).Select(w => new[] { P(w[0]), P(w[1]) }).OrderBy(p => p[0]).ToArray();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("LMS400 stand-in on 127.0.0.1:" + port + (scene == null ? ", wall at " + wall + " mm" : ", scene " + args[1]));
            while (true)
                using (var client = listener.AcceptTcpClient())
                    Serve(client);
        }

        // One client at a time: commands are answered as they come, scans are sent at the scanning frequency.
        static void Serve(TcpClient client)
        {
            Console.WriteLine("Client connected");
            var s = client.GetStream();
            var buf = new List<byte>();
            var rd = new byte[4096];
            var clock = Stopwatch.StartNew();
            double next = 0;
            level = 0;
            scansLeft = 0;
            try
            {
                while (true)
                {
                    if (client.Available > 0)
                    {
                        buf.AddRange(rd.Take(s.Read(rd, 0, rd.Length)));
                        string cmd;
                        while ((cmd = Unframe(buf)) != null)
                        {
                            if (cmd == "")
                                continue;
                            string reply;
                            try { reply = Answer(cmd); }
                            catch (Exception) { reply = "sFA FF00"; } // a command it cannot read: syntax error
                            Console.WriteLine("< " + cmd + "\n> " + reply);
                            Send(s, Encoding.ASCII.GetBytes(reply));
                        }
                    }
                    else if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                        break;
                    else if (scansLeft != 0 && clock.Elapsed.TotalSeconds >= next)
                    {
                        Send(s, Scan());
                        if (scansLeft > 0) scansLeft--;
                        next = clock.Elapsed.TotalSeconds + 1 / freq;
                    }
                    else
                        Thread.Sleep(1);
                }
            }
            catch (IOException) { }
            Console.WriteLine("Client disconnected");
        }

        static string Answer(string cmd)
        {
            string[] w = cmd.Split(' ');
            string name = w.Length > 1 ? w[1] : "";
            bool byRough = name == "mSCconfigbyfreq" || name == "mSCconfigbyang";
            int needs = byRough || name == "mDCreset" ? 2 : name == "mSCsetscanconfig" || name == "mEEwriteall" || w[0] == "sWN" ? 3 : 0;
            if ((byRough ? Level(w[2], w[3]) : level) < needs) // the rough configurations carry their own level and password
                return "sFA FFC8";
            switch (w[0] + " " + name)
            {
                case "sRN DeviceIdent": return "sRA DeviceIdent " + Name.Length + " " + Name + " " + Version.Length + " " + Version;
                case "sMN GetAccessMode": return "sAN GetAccessMode " + level.ToString("X2");
                case "sMN SetAccessMode":
                    int l = Level(w[2], w[3]);
                    if (l > 0) level = l;
                    return "sAN SetAccessMode " + (l > 0 ? "01" : "00");
                case "sMN mSCsetscanconfig": return Configure(name, P(w[2]), P(w[3]), P(w[4]), P(w[5]));
                case "sMN mSCconfigbyfreq": return Configure(name, P(w[4]), new[] { 1.0, 0.5, 0.25 }[H(w[5])], P(w[6]), P(w[7]));
                case "sMN mSCconfigbyang": return Configure(name, new[] { 500.0, 350, 200 }[H(w[5])], P(w[4]), P(w[6]), P(w[7]));
                case "sMN mLRreqdata": dataType = H(w[2]); scansLeft = -1; return "sAN mLRreqdata 00000000";
                case "sMN mLRreqtrigdata": dataType = H(w[2]); scansLeft = 0; return "sAN mLRreqtrigdata 00000000";
                case "sMN mLRstopdata": scansLeft = 0; return "sAN mLRstopdata 00000000";
                case "sMN mEEwriteall": return "sAN mEEwriteall 00000000";
                case "sMN mDCreset": level = 0; scansLeft = 0; return "sAN mDCreset 00000000";
                case "sMN Run": level = 0; return "sAN Run 01";
                case "sWN LRscnt": scansLeft = H(w[2]); break; // software trigger: the scans go out at once
                case "sWN FLrang": P(w[2]); P(w[3]); break;
            }
            return w[0] == "sWN" ? "sWA " + name : "sFA FF79";
        }

        // The level asked for when its password is right, else -1.
        static int Level(string lv, string pw)
        {
            int l = H(lv);
            return l >= 1 && l < Passwords.Length && Passwords[l] == pw ? l : -1;
        }

        // The stand-in reaches at most 2000 Hz per degree of resolution (500 Hz needs 0.25, 200 Hz allows 0.1);
        // the value quality rises as the frequency falls.
        static string Configure(string name, double f, double r, double a, double wd)
        {
            if (f > 2000 * r + 1e-6)
                return "sAN " + name + " 0000CE07";
            freq = f; res = r; start = a; width = wd;
            return "sAN " + name + " 00000000 " + X((float)f) + " " + X((float)r) + " " + ((int)(50000 / f)).ToString("X2");
        }

        // Header: type (UInt16) at 0, start angle (Int32, 1/10000 degree) at 4, step (UInt16) at 8, count at 10,
        // frequency at 12; values from 20: distance (mm, UInt16), distance + remission (3 bytes) or, from 22,
        // remission only (1 byte).
        static byte[] Scan()
        {
            int a0 = (int)Math.Round(start * 10000), step = (int)Math.Round(res * 10000), n = (int)Math.Round(width / res) + 1;
            var p = new byte[dataType == 0x22 ? 22 + n : 20 + n * (dataType == 0x21 ? 2 : 3)];
            BitConverter.GetBytes((ushort)dataType).CopyTo(p, 0);
            BitConverter.GetBytes(a0).CopyTo(p, 4);
            BitConverter.GetBytes((ushort)step).CopyTo(p, 8);
            BitConverter.GetBytes((ushort)n).CopyTo(p, 10);
            BitConverter.GetBytes((ushort)freq).CopyTo(p, 12);
            for (int i = 0; i < n; i++)
            {
                double d = Math.Min(Distance((a0 + i * step) / 10000.0), 65535);
                byte rem = (byte)Math.Min(255, 255 * 500 / Math.Max(d, 1)); // fainter with distance
                if (dataType == 0x22)
                    p[22 + i] = rem;
                else if (dataType == 0x21)
                    BitConverter.GetBytes((ushort)d).CopyTo(p, 20 + 2 * i);
                else
                {
                    BitConverter.GetBytes((ushort)d).CopyTo(p, 20 + 3 * i);
                    p[22 + 3 * i] = rem;
                }
            }
            return p;
        }

        static double Distance(double a)
        {
            if (scene == null)
                return wall / Math.Sin(a * Math.PI / 180);
            int i = Array.FindIndex(scene, q => q[0] >= a);
            if (i <= 0)
                return scene[i < 0 ? scene.Length - 1 : 0][1];
            double[] q0 = scene[i - 1], q1 = scene[i];
            return q0[1] + (q1[1] - q0[1]) * (a - q0[0]) / (q1[0] - q0[0]);
        }

        // Takes the first frame off buf: null while it is incomplete, "" for a frame with a bad checksum (dropped).
        static string Unframe(List<byte> buf)
        {
            while (buf.Count >= 4 && buf.Take(4).Any(b => b != 2))
                buf.RemoveAt(0);
            if (buf.Count < 8)
                return null;
            int len = buf[4] << 24 | buf[5] << 16 | buf[6] << 8 | buf[7];
            if (buf.Count < 9 + len)
                return null;
            byte[] p = buf.Skip(8).Take(len).ToArray();
            bool ok = buf[8 + len] == Crc(p);
            buf.RemoveRange(0, 9 + len);
            if (!ok)
                Console.WriteLine("Dropped a frame with a bad checksum");
            return ok ? Encoding.ASCII.GetString(p) : "";
        }

        static void Send(Stream s, byte[] p)
        {
            var f = new List<byte> { 2, 2, 2, 2, (byte)(p.Length >> 24), (byte)(p.Length >> 16), (byte)(p.Length >> 8), (byte)p.Length };
            f.AddRange(p);
            f.Add(Crc(p));
            s.Write(f.ToArray(), 0, f.Count);
        }

        static byte Crc(byte[] p) { return p.Aggregate((byte)0, (c, b) => (byte)(c ^ b)); }
        static double P(string s) { return double.Parse(s, NumberStyles.Float, Inv); }
        static int H(string s) { return int.Parse(s, NumberStyles.HexNumber); }
        static string X(float f) { return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0).ToString("X8"); }
    }
}
