/*
 * xUnit tests that drive the TcpC3Com client against a loopback TcpListener standing in for the
 * controller, plus checks of RobCoord bounds and of Scanner3D's GoPTP. Most tests call Connect,
 * make the client send a command, read the lines the peer received with Frame, answer with Reply,
 * and then wait on the DataRead event before they inspect RecBlock. The constructor installs a
 * plain SynchronizationContext before any client is built, and Dispose closes whatever was opened
 * and puts the old context back. The Collection attribute makes xUnit run this class one test at a
 * time with the other classes of the same collection, never in parallel with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EpsonC3Com;
using XNA1;
using Xunit;
using static EpsonC3Com.TcpC3Com;

[Collection("Robot port")]
public class EpsonC3ComTests : IDisposable
{
    readonly SynchronizationContext oldContext = SynchronizationContext.Current;
    /// <summary>
    /// Counts DataRead events: each Wait takes one, so each test waits once per reply it expects.
    /// </summary>
    readonly SemaphoreSlim dataRead = new SemaphoreSlim(0);
    TcpListener listener;
    TcpClient peer;
    StreamReader peerIn;
    TcpC3Com com;

    public EpsonC3ComTests()
    {
        // TcpC3Com posts its events to the context it was built on: the thread pool here.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        Environment.SetEnvironmentVariable("ROBOT_IP", "127.0.0.1");
        Environment.SetEnvironmentVariable("SCANNER_IP", "127.0.0.1");
    }

    public void Dispose()
    {
        // Any field may still be null, for instance in tests that never call Connect.
        if (com != null) com.Close();
        if (peer != null) peer.Close();
        if (listener != null) listener.Stop();
        SynchronizationContext.SetSynchronizationContext(oldContext);
    }

    // Connects a TcpC3Com to a loopback peer on a free port.
    void Connect(Action<TcpC3Com> setup = null)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // client.
        listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        com = new TcpC3Com("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port) { ErrMessage = MessType.None };
        // The setup runs before Connect, so options such as TimeoutVal or TryAlive are already in
        // force once the link is up.
        if (setup != null) setup(com);
        com.DataRead += () => dataRead.Release();
        // Connect can succeed before AcceptTcpClient, because the listener's backlog completes the
        // connection.
        Assert.True(com.Connect());
        peer = listener.AcceptTcpClient();
        // ReadLine drops the line ending, so Frame puts back a bare "\n", and the expected frames
        // are written with "\n" only.
        peerIn = new StreamReader(peer.GetStream(), Encoding.ASCII);
    }

    // Reads the given number of lines the peer got.
    string Frame(int lines)
    {
        string s = "";
        // Blocks until each line arrives; for "!InitS\n2 50 40 30 200 12.5 100\n" the caller
        // passes 2 and gets both lines back.
        for (int i = 0; i < lines; i++) s += peerIn.ReadLine() + "\n";
        return s;
    }

    void Reply(string reply)
    {
        byte[] data = Encoding.ASCII.GetBytes(reply + "\r\n");
        peer.GetStream().Write(data, 0, data.Length);
    }

    /// <summary>
    /// Maps each row's command name to one Send call; any name not listed falls through to
    /// SendCurPosJ.
    /// </summary>
    static bool Send(TcpC3Com c, string command)
    {
        var p = new RobCoord.XYZ(1, 2, 3, 4, 5, 6);
        var q = new RobCoord.XYZ(7, 8, 9, 10, 11, 12.5);
        var j = new RobCoord.JntAngl(10, -20, 30, 0, 45, -90);
        switch (command) {
            case "Init": return c.SendInit();
            case "InitS": return c.SendInitS(PowerState.High, new InitPar { Speed = 50, Accel = 40, Decel = 30, SpeedS = 200, AccelS = 12.5, DecelS = 100 });
            case "Power": return c.SendPower(PowerState.Low);
            case "Exit": return c.SendClose();
            case "DI": return c.SendDI(4);
            case "DO": return c.SendDO(3, true);
            case "DOR": return c.SendDOR(5);
            case "Go": return c.SendGo(p);
            case "GoM": return c.SendGoM(true, p);
            case "Move": return c.SendMove(q);
            case "Arc": return c.SendArc(p, q);
            case "PullM": return c.SendPullM(p, q, 100, PullType.LeaveAndGet);
            case "GoJnt": return c.SendGoJnt(j);
            case "MoveJnt": return c.SendMoveJnt(j);
            case "RotAll": return c.SendRotAll(j);
            case "RotJnt": return c.SendRotJnt(2, -15.5);
            case "ToolS": return c.SendToolSet(1, p);
            case "Tool": return c.SendTool(1);
            case "HomeS": return c.SendHomeSet(new double[] { 0, -20, 30, 0, 45.5, 0 });
            case "Home": return c.SendHome();
            case "CurPosP": return c.SendCurPosP();
            default: return c.SendCurPosJ();
        }
    }

    /// <summary>
    /// Joins each coordinate's Str with single spaces, giving for instance "10 -20.5 30 0 90 -180".
    /// </summary>
    static string Text(params RobCoord.Coord[] v)
    {
        return string.Join(" ", v.Select(c => c.Str));
    }

    /// <summary>
    /// Each row gives the command, the exact lines the peer must receive, the reply the peer sends,
    /// and the value the reply must yield, or null where no value is checked.
    /// </summary>
    [Theory]
    [InlineData("Init", "!Init\n", "<Init", null)]
    [InlineData("InitS", "!InitS\n2 50 40 30 200 12.5 100\n", "<InitS", null)]
    [InlineData("Power", "!Power\n1\n", "<Power", null)]
    [InlineData("Exit", "!Exit\n", "<Exit", null)]
    [InlineData("DI", "?DI\n4\n", "<DI: True", "True")]
    [InlineData("DO", "!DO\n3 1\n", "<DO", null)]
    [InlineData("DOR", "?DOR\n5\n", "<DOR: True", "True")]
    [InlineData("Go", "!Go\n1 2 3 4 5 6\n", "<Go", null)]
    [InlineData("GoM", "!GoM\n1 1 2 3 4 5 6\n", "<GoM: True", "True")]
    [InlineData("Move", "!Move\n7 8 9 10 11 12.5\n", "<Move", null)]
    [InlineData("Arc", "!Arc\n1 2 3 4 5 6 7 8 9 10 11 12.5\n", "<Arc", null)]
    [InlineData("PullM", "!PullM\n1 1 2 3 4 5 6 100 7 8 9\n", "<PullM: True", "True")]
    [InlineData("GoJnt", "!GoJnt\n10 -20 30 0 45 -90\n", "<GoJnt", null)]
    [InlineData("MoveJnt", "!MoveJnt\n10 -20 30 0 45 -90\n", "<MoveJnt", null)]
    [InlineData("RotAll", "!RotAll\n10 -20 30 0 45 -90\n", "<RotAll", null)]
    [InlineData("RotJnt", "!RotJnt\n2 -15.5\n", "<RotJnt", null)]
    [InlineData("ToolS", "!ToolS\n1 -1 2 3 4 -5 6\n", "<ToolS", null)]
    [InlineData("Tool", "!Tool\n1\n", "<Tool", null)]
    [InlineData("HomeS", "!HomeS\n0 -20 30 0 45.5 0\n", "<HomeS", null)]
    [InlineData("Home", "!Home\n", "<Home", null)]
    [InlineData("CurPosP", "?CurPosP\n", "<CurPosP: 10 -20.5 30 0 90 -180", "10 -20.5 30 0 90 -180")]
    [InlineData("CurPosJ", "?CurPosJ\n", "<CurPosJ: 1 2 3 4 5 6.25", "1 2 3 4 5 6.25")]
    public void Command_SendsItsFrameAndTakesItsReply(string command, string frame, string reply, string value)
    {
        Connect();
        Assert.True(Send(com, command));
        // The number of lines to read is the count of "\n" in the expected frame.
        Assert.Equal(frame, Frame(frame.Count(ch => ch == '\n')));
        Reply(reply);
        // Wait returns false after 20 seconds, so a reply that is never handled fails the test
        // instead of hanging it.
        Assert.True(dataRead.Wait(20000));
        Assert.Equal(ReceiveBlock.RecState.ValOK, com.RecBlock.State);
        Assert.Equal(reply, com.RecBlock.ReceiveData);
        var b = com.RecBlock;
        // Position replies are checked value by value through their parsed fields; the other rows
        // that carry a value expect RecBool to be true.
        if (command == "CurPosP")
            Assert.Equal(value, Text(b.ReceivedXYZ.x, b.ReceivedXYZ.y, b.ReceivedXYZ.z, b.ReceivedXYZ.u, b.ReceivedXYZ.v, b.ReceivedXYZ.w));
        else if (command == "CurPosJ")
            Assert.Equal(value, Text(b.ReceivedJntAngl.J1, b.ReceivedJntAngl.J2, b.ReceivedJntAngl.J3, b.ReceivedJntAngl.J4, b.ReceivedJntAngl.J5, b.ReceivedJntAngl.J6));
        else if (value != null)
            Assert.True(b.RecBool);
    }

    /// <summary>
    /// A "&lt;E_" reply is an Error carrying its number, while a reply that is for another command,
    /// lacks "&lt;", has five values, a non-numeric value, or "1" instead of a boolean is a
    /// ValError with no error number.
    /// </summary>
    [Theory]
    [InlineData("Go", "<E_12", ReceiveBlock.RecState.Error, 12)]
    [InlineData("Go", "<Init", ReceiveBlock.RecState.ValError, 0)]
    [InlineData("Go", "Go", ReceiveBlock.RecState.ValError, 0)]
    [InlineData("CurPosP", "<CurPosP: 1 2 3 4 5", ReceiveBlock.RecState.ValError, 0)]
    [InlineData("CurPosP", "<CurPosP: 1 2 3 4 5 x", ReceiveBlock.RecState.ValError, 0)]
    [InlineData("DI", "<DI: 1", ReceiveBlock.RecState.ValError, 0)]
    public void BadOrForeignReply_IsNotTakenAsTheAnswer(string command, string reply, ReceiveBlock.RecState state, int error)
    {
        Connect();
        Assert.True(Send(com, command));
        Reply(reply);
        Assert.True(dataRead.Wait(20000));
        Assert.Equal(state, com.RecBlock.State);
        Assert.Equal(error, com.RecBlock.RecError);
        // Validated follows only the reply's prefix: "<CurPosP: 1 2 3 4 5" has the right prefix,
        // so it is validated even though its values give ValError.
        Assert.Equal(reply.StartsWith("<" + command) || reply.StartsWith("<E_"), com.Validated);
        // None of these replies may drop the link.
        Assert.True(com.Connected);
    }

    [Fact]
    public void MissingReply_TimesOutAndCloses()
    {
        bool closed = false;
        // The peer never answers, so the client must report Timeout through DataRead, drop the
        // link and raise ClosingConnection.
        Connect(c => { c.TimeoutVal = 300; c.ClosingConnection += () => closed = true; });
        Assert.True(com.SendCurPosP());
        Assert.True(dataRead.Wait(20000));
        Assert.Equal(ReceiveBlock.RecState.Timeout, com.RecBlock.State);
        Assert.False(com.Connected);
        // ClosingConnection may be handled on another thread after DataRead, hence the polling
        // instead of a plain check.
        Assert.True(SpinWait.SpinUntil(() => closed, 20000));
    }

    [Fact]
    public void DroppedLink_SendReturnsFalseAndCloses()
    {
        Connect();
        // A linger time of zero makes Close reset the connection instead of closing it in order.
        peer.Client.LingerState = new LingerOption(true, 0);
        peer.Close();   // the controller resets the link
        // Gives the reset time to reach the client before it sends.
        Thread.Sleep(300);
        Assert.False(com.SendInit());
        Assert.False(com.Connected);
    }

    [Fact]
    public void KeepAlive_SwitchedOff_SendsNoProbe()
    {
        Connect(c => { c.TryAlive = true; c.TryAliveVal = 1000; });
        com.TryAliveSet(false, 0);
        Thread.Sleep(2500);
        // Available being zero means not one byte, not even a probe line, reached the peer during
        // the sleep.
        Assert.Equal(0, peer.Available);
    }

    [Fact]
    public void CommandSentWhileKeepAliveProbeIsPending_TakesItsOwnReply()
    {
        Connect(c => { c.TryAlive = true; c.TryAliveVal = 200; });
        // The first probe reaches the peer as the line "L".
        Assert.Equal("!L\n", Frame(1));
        // Waits until the client has sent the probe and is waiting for its reply, so the command
        // below goes out while the probe is pending.
        Assert.True(SpinWait.SpinUntil(() => com.SentData == "L" && com.RecBlock.State == ReceiveBlock.RecState.Waiting, 20000));
        com.TryAliveSet(false, 0);   // no later probe
        Assert.True(com.SendHome());
        Assert.Equal("!Home\n", Frame(1));
        Thread.Sleep(300);   // the command's read is set up before the probe's reply comes
        Reply("<L");
        Thread.Sleep(300);   // the probe's read takes its reply alone
        Reply("<Home");
        // The last reply handled must be "<Home", not the probe's "<L".
        Assert.True(dataRead.Wait(20000));
        Assert.Equal(ReceiveBlock.RecState.ValOK, com.RecBlock.State);
        Assert.Equal("<Home", com.RecBlock.ReceiveData);
    }

    [Fact]
    public void CoordCheck_TakesTheBoundsAsValid_AndNormalizesOutOfBoundsToThem()
    {
        Assert.True(new RobCoord.XYZ().CheckCoord(false));   // y and z default to their lower bounds
        var p = new RobCoord.XYZ(0, 500, 0);
        // y of 500 lies outside its range: CheckCoord(true) reports it and sets y to 200, after
        // which the point passes CheckCoord(false).
        Assert.False(p.CheckCoord(true));
        Assert.Equal(200, p.y.Real);
        Assert.True(p.CheckCoord(false));
    }

    [Theory]
    [InlineData(MessType.Console, true)]
    [InlineData(MessType.None, false)]
    public void InfoMessages_FollowInfoMessage(MessType type, bool shown)
    {
        // The console is restored in the finally block, so a failing assertion does not leave the
        // output redirected for later tests.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try {
            Connect(c => c.InfoMessage = type);
            com.SendHome();
            Frame(1);
            Reply("<Home");
            Assert.True(dataRead.Wait(20000));
        } finally {
            Console.SetOut(console);
        }
        // With MessType.Console the opening and sent-frame messages appear on the console; with
        // None neither does.
        Assert.Equal(shown, output.ToString().Contains("Communication channel opened"));
        Assert.Equal(shown, output.ToString().Contains("Sent!Home\n"));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("1 2 3 4 5 6 false\n1 2 3 4 5 6\n")]
    public void GoPTP_RefusesMissingFileOrWrongFieldCount(string content)
    {
        string file = Path.GetTempFileName();
        // Null deletes the temp file so that it is missing; the other content has seven fields on
        // its first line but six on its second.
        if (content == null) File.Delete(file); else File.WriteAllText(file, content);
        Assert.False(new Scanner3D().GoPTP(file));
    }

    [Fact]
    public void GoPTP_EmptyFile_EndsAtOnce_AndLeavesTheNextRunFree()
    {
        var scanner = new Scanner3D();
        int ended = 0;
        scanner.OnPTPEnd += (s, e) => ended++;
        // GetTempFileName creates an empty file, so GoPTP gets no points: each call must be
        // accepted and raise OnPTPEnd once, giving a count of 2.
        string file = Path.GetTempFileName();
        Assert.True(scanner.GoPTP(file));
        Assert.True(scanner.GoPTP(file));
        Assert.Equal(2, ended);
    }

    // Runs each posted event under Gate, so a call made under Gate does not interleave with an
    // event handler, as on the program's one UI thread.
    sealed class SerialContext : SynchronizationContext
    {
        public readonly object Gate = new object();
        public override void Post(SendOrPostCallback d, object state) { base.Post(s => { lock (Gate) d(s); }, state); }
    }

    [Fact]
    public void GoPTP_GoodFile_RunsEveryPointThroughTheRobot_AndRefusesAnotherMeanwhile()
    {
        // The scanner's events then run one at a time under Gate, as they would on a single UI
        // thread.
        var context = new SerialContext();
        SynchronizationContext.SetSynchronizationContext(context);
        using (var robot = new RobotPeer()) {
            var scanner = new Scanner3D();
            var ended = new ManualResetEventSlim();
            scanner.OnPTPEnd += (s, e) => ended.Set();
            string file = Path.GetTempFileName();
            // Three points of seven fields each; the seventh is never sent to the robot.
            File.WriteAllText(file, "10 500 300 0 0 -90 False\n20.5 510 310 5 0 -90 True\n30 520 320 0 -5 -85 False\n");
            try {
                scanner.Initialize();
                // Initialize is done once the pose read back from the robot has W at -90.
                Assert.True(SpinWait.SpinUntil(() => scanner.W == -90, 20000));   // initial pose read back
                // Holding Gate keeps every event handler out between the two calls, so the second
                // call finds the first run still going and is refused.
                lock (context.Gate) {
                    Assert.True(scanner.GoPTP(file));
                    Assert.False(scanner.GoPTP(new List<Scanner3D.TrajectoryPoint> { new Scanner3D.TrajectoryPoint(1, 2, 3) }));
                }
                Assert.True(ended.Wait(20000));
                Assert.True(SpinWait.SpinUntil(() => scanner.X == 30, 20000));
                // Before the file's points the robot gets the tool setup, the tool selection and a
                // first Go; then each point follows in order as a Go with six values.
                Assert.Equal(new[] { "ToolS 1 0.5 43 25.5 0 0.5 0.5", "Tool 1", "Go 50 540 440 0 0 -90",
                    "Go 10 500 300 0 0 -90", "Go 20.5 510 310 5 0 -90", "Go 30 520 320 0 -5 -85" }, robot.Frames);
                // The scanner's pose ends at the last point of the file.
                Assert.Equal(new float[] { 30, 520, 320, 0, -5, -85 }, new[] { scanner.X, scanner.Y, scanner.Z, scanner.U, scanner.V, scanner.W });
                Assert.Single(scanner.Memory);
            } finally {
                // Terminate runs even when an assertion fails, before RobotPeer is disposed.
                scanner.Terminate();
            }
        }
    }
}
