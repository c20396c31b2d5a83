// Stand-in for the Epson robot controller's TCP server program and the robot it drives.
// It reads the frames EpsonC3Com.TcpC3Com sends ("!Name\n" or "?Name\n", then one argument line for
// the commands that take arguments), prints each command, keeps the state the commands set and
// answers "<Name", "<Name: value" for the queries, "<E_1" for an unknown command and "<E_2" for bad
// arguments. Digital inputs are wired back from the outputs of the same number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EpsonRobot
{
    class Program
    {
        // Number of arguments each command takes; 0 means no argument line follows.
        static readonly Dictionary<string, int> ArgCount = new Dictionary<string, int> {
            { "Init", 0 }, { "Exit", 0 }, { "Home", 0 }, { "CurPosP", 0 }, { "CurPosJ", 0 }, { "L", 0 },
            { "InitS", 7 }, { "Power", 1 }, { "DI", 1 }, { "DO", 2 }, { "DOR", 1 }, { "Go", 6 }, { "GoM", 7 },
            { "Move", 6 }, { "Arc", 12 }, { "PullM", 11 }, { "GoJnt", 6 }, { "MoveJnt", 6 }, { "RotAll", 6 },
            { "RotJnt", 2 }, { "ToolS", 7 }, { "Tool", 1 }, { "HomeS", 6 },
        };

        static double[] pose = new double[6], joints = new double[6], home = new double[6];
        static double[][] tools = new double[16][];
        static bool[] outputs = new bool[256];
        static bool magnet;
        static int tool, power;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2000;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Robot controller stand-in listening on 127.0.0.1:" + port);
            while (true)
                using (var client = listener.AcceptTcpClient()) {
                    Console.WriteLine("Connected");
                    try { Serve(client.GetStream()); } catch (IOException) { }
                    Console.WriteLine("Disconnected");
                }
        }

        static void Serve(NetworkStream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string head;
            while ((head = reader.ReadLine()) != null) {
                string name = head.Length > 0 ? head.Substring(1) : head, line = "";
                if (ArgCount.ContainsKey(name) && ArgCount[name] > 0 && (line = reader.ReadLine()) == null)
                    return;
                Console.WriteLine((name + " " + line).TrimEnd());
                string reply;
                try {
                    double[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    reply = !ArgCount.ContainsKey(name) ? "E_1" : a.Length != ArgCount[name] ? "E_2" : Execute(name, a);
                } catch (Exception) {
                    reply = "E_2";
                }
                byte[] data = Encoding.ASCII.GetBytes("<" + reply + "\n");
                stream.Write(data, 0, data.Length);
            }
        }

        static string Execute(string name, double[] a)
        {
            switch (name) {
                case "InitS": case "Power": power = (int)a[0]; break;
                case "DI": case "DOR": return name + ": " + outputs[(int)a[0]];
                case "DO": outputs[(int)a[0]] = a[1] != 0; break;
                case "Go": case "Move": pose = a; break;
                case "Arc": pose = a.Take(6).ToArray(); break;
                case "GoM": magnet = a[0] != 0; pose = a.Skip(1).ToArray(); return name + ": " + magnet;
                // Type 0 takes the part at A and leaves it at B, type 1 leaves at A and takes at B;
                // the robot ends over B (its x y z) with A's orientation.
                case "PullM": magnet = a[0] != 0; pose = new[] { a[8], a[9], a[10], a[4], a[5], a[6] };
                    return name + ": " + magnet;
                case "GoJnt": case "MoveJnt": joints = a; break;
                case "RotAll": for (int i = 0; i < 6; i++) joints[i] += a[i]; break;
                case "RotJnt": joints[(int)a[0] - 1] += a[1]; break;
                case "ToolS": tools[(int)a[0]] = a.Skip(1).ToArray(); break;
                case "Tool": tool = (int)a[0]; break;
                case "HomeS": home = a; break;
                case "Home": joints = (double[])home.Clone(); break;
                case "CurPosP": return name + ": " + Text(pose);
                case "CurPosJ": return name + ": " + Text(joints);
            }
            return name;
        }

        static string Text(double[] v)
        {
            return string.Join(" ", v.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
