/*
 * Runs the whole program through its entry point on a separate thread, with RobotPeer playing the
 * robot. It waits for the main window and the initial Go pose, changes X, presses Go and checks
 * the robot receives the new pose. Closing the window must end the program without exception,
 * close the robot link and disconnect the scanner.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sensors.Scanners.MicroEpsilonSC2750;
using XNA1;
using Xunit;

[Collection("Robot port")]
public class ProgramTests
{
    [Fact]
    public void MainWindowStartsAtTheInitialPoseGoesToTheTypedPoseAndClosingItEndsTheProgram()
    {
        using (var robot = new RobotPeer()) {
            Exception failure = null;
            var main = new Thread(() => {
                try { typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
                catch (Exception e) { failure = e; }
            });
            // Windows Forms needs a single-threaded apartment.
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            MainForm form = null;
            Assert.True(SpinWait.SpinUntil(() => (form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null
                && robot.Frames.Contains("Go 50 540 440 0 0 -90"), 60000));
            Func<string, NumericUpDown> field = name => (NumericUpDown)form.Controls.Find(name, true)[0];

            // Controls are touched only on the form's own thread.
            form.Invoke(new Action(() => {
                Assert.Equal(new decimal[] { 50, 540, 440, 0, 0, -90 }, new[] { "numX", "numY", "numZ", "numU", "numV", "numW" }.Select(n => field(n).Value));
                field("numX").Value = 60;
                ((Button)form.Controls.Find("btnGo", true)[0]).PerformClick();
            }));
            Assert.True(SpinWait.SpinUntil(() => robot.Frames.Contains("Go 60 540 440 0 0 -90"), 20000));

            // Reads the private Scan field to check the scanner's connection state.
            var scan = (scanCONTROL)typeof(Scanner3D).GetField("Scan", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.GamePointer.Scanner);
            Assert.True(scan.Connected);
            form.Invoke(new Action(form.Close));
            Assert.True(main.Join(60000));
            Assert.Null(failure);
            Assert.True(robot.Closed.Wait(20000));
            Assert.False(scan.Connected);
        }
    }
}
