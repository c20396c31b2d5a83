using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using XNA1;
using Xunit;

// The robot end of Scanner3D's link, on the port Scanner3D uses: it records each frame with its
// arguments, answers "<Name", and CurPosP with the pose of the last Go.
sealed class RobotPeer : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 2000);
    readonly List<string> frames = new List<string>();
    public readonly ManualResetEventSlim Closed = new ManualResetEventSlim();

    public RobotPeer()
    {
        // Scanner3D reads its addresses once per process, maybe before this process had ROBOT_IP.
        foreach (string name in new[] { "ROBOT_IP", "SCANNER_IP" }) {
            var field = typeof(Scanner3D).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            if ((string)field.GetValue(null) != "127.0.0.1") field.SetValue(null, "127.0.0.1");
        }
        listener.Start();
        Task.Run(() => {
            using (var client = listener.AcceptTcpClient()) {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                string name, pose = "";
                while ((name = reader.ReadLine()) != null) {
                    name = name.Substring(1);
                    if (name != "Init" && name != "CurPosP") {
                        string args = reader.ReadLine();
                        lock (frames) frames.Add(name + " " + args);
                        if (name == "Go") pose = args;
                    }
                    byte[] data = Encoding.ASCII.GetBytes("<" + name + (name == "CurPosP" ? ": " + pose : "") + "\n");
                    client.GetStream().Write(data, 0, data.Length);
                }
            }
            Closed.Set();
        });
    }

    public string[] Frames { get { lock (frames) return frames.ToArray(); } }

    public void Dispose()
    {
        listener.Stop();
    }
}

// Tests that listen on the robot's fixed port run one at a time.
[CollectionDefinition("Robot port")]
public class RobotPortCollection { }
