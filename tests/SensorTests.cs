/*
 * Tests the Sensor base class: its reading statistics, switching a PipeFileWriter saver, and
 * raising SensorMeasured while another thread adds and removes handlers. PipeSensor attaches a
 * pipe when a saver is set, writes each reading to that pipe as one byte, and logs what each pipe
 * receives and when it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ixvalin.Comm;
using Ixvalin.Comm.PipeFile;
using Sensors;
using Xunit;

namespace Tests
{
    public class SensorTests
    {
        class PipeSensor : Sensor
        {
            public readonly List<string> Log = new List<string>();
            IPipe pipe;
            /// <summary>
            /// Readings that arrive while no saver is attached are dropped, because pipe is null
            /// then.
            /// </summary>
            public PipeSensor() { SensorMeasured += (s, m) => { if (pipe != null) pipe.Write(new[] { (byte)(int)m }); }; }
            protected override void OnSaverAttached(PipeFileWriter saver)
            {
                pipe = saver.PipeAttach("sensor");
                pipe.PipeWritten += (p, d) => Log.Add(saver.FileName + " " + d[0]);
            }
            protected override void OnSaverDetached(PipeFileWriter saver)
            {
                // The close handler is hooked just before Close, so the log records which file's
                // pipe closed.
                pipe.PipeClosed += p => Log.Add(saver.FileName + " closed");
                pipe.Close();
                pipe = null;
            }
        }

        [Fact]
        public void SensorStatisticsAndSaverAttach()
        {
            var s = new PipeSensor();
            for (int i = 1; i <= 3; i++)
                s.OnSensorMeasured(i);
            // After three quick readings the count is 3 and the frequency is still 0.
            Assert.Equal(new object[] { 3L, 0f, 3 }, new object[] { s.Statistics.Count, s.Statistics.Frequency, s.SensorMeasValue });
            Thread.Sleep(1100);
            s.OnSensorMeasured(4);
            Assert.InRange(s.Statistics.Frequency, 0.1f, 4 / 1.1f); // 4 readings over more than 1.1 s

            string f1 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"), f2 = f1 + "2";
            using (PipeFileWriter w1 = new PipeFileWriter(f1), w2 = new PipeFileWriter(f2))
            {
                s.Saver = w1;
                s.OnSensorMeasured(5);
                // Replacing the saver detaches the old one first, so f1's close is logged before
                // f2 receives 6; setting null then detaches f2, and reading 7 is not logged.
                s.Saver = w2;
                s.OnSensorMeasured(6);
                s.Saver = null;
                s.OnSensorMeasured(7);
            }
            File.Delete(f1);
            File.Delete(f2);
            Assert.Equal(new[] { f1 + " 5", f1 + " closed", f2 + " 6", f2 + " closed" }, s.Log);
            // The count keeps growing across saver changes and counts all seven readings.
            Assert.Equal(7, s.Statistics.Count);
        }

        [Fact]
        public void MeasuringWhileTheLastHandlerIsRemovedOnAnotherThread()
        {
            var s = new Sensor();
            Action<object, object> handler = (o, m) => { };
            bool stop = false;
            // The volatile read makes the stop flag, which the test thread writes, visible to this
            // loop.
            var t = new Thread(() => { while (!Volatile.Read(ref stop)) { s.SensorMeasured += handler; s.SensorMeasured -= handler; } });
            t.Start();
            try
            {
                for (int i = 0; i < 1000000; i++)
                    s.OnSensorMeasured(i); // threw NullReferenceException when the handler went between check and call
            }
            finally
            {
                Volatile.Write(ref stop, true);
                t.Join();
            }
        }
    }
}
