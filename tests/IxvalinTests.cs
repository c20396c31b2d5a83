/*
 * Tests several Ixvalin library parts on their own: the byte reader and writer, the logger's
 * suppression of repeated lines, quaternion and vector math, the pipe-file capture writer and its
 * replaying reader, and the TCP socket wrapper. Each test builds its own inputs, such as unmanaged
 * memory, temp files or a loopback port, then compares the results with values worked out by hand.
 * The pipe-file tests call the reader's receive loop directly, so events and callbacks land in a
 * plain list in the order they fire. The logger test runs in a separate AppDomain so Logger's
 * static state and file belong to it alone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Ixvalin.Comm;
using Ixvalin.Comm.Network;
using Ixvalin.Comm.PipeFile;
using Ixvalin.Mathematics;
using Ixvalin.Utils.Log;
using Ixvalin.Utils.Streaming;
using Xunit;

#pragma warning disable 618 // the Size08/16/32 and quaternion division members are marked obsolete

namespace Tests
{
    public class IxvalinTests
    {
        [Fact]
        public void ReaderFromPointerAndStreamAndAppendReadBackWhatWasWritten()
        {
            // The eight bytes sit at offset 4 of a 16-byte block, and the reader is given offset 4
            // and length 8, so its first read must start at byte 1.
            IntPtr mem = Marshal.AllocHGlobal(16);
            Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0, mem + 4, 8);
            using (var r = new FastByteReader(mem, 4, 8))
            {
                // Bytes 1,2,3,4 read as a little-endian value give 0x04030201.
                Assert.Equal(0x04030201u, r.ReadUInt32());
                // Appending extends the readable data without moving Position: after 4 bytes read,
                // 4 original plus 2 plus 2 appended bytes remain, which the next read takes as 8.
                r.Append(new byte[] { 9, 10 });
                r.Append(new MemoryStream(new byte[] { 11, 12 }), 2);
                Assert.Equal(4, r.Position);
                Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10, 11, 12 }, r.ReadArrayByte(8));
                // Reading past the appended data must throw rather than return short.
                Assert.Throws<EndOfStreamException>(() => r.ReadArrayByte(1));
                // A stream holding fewer bytes than asked appends only those.
                r.Append(new MemoryStream(new byte[] { 13 }), 4);
                // Array elements are evaluated left to right, so Remaining is read before ReadByte
                // consumes the single appended byte.
                Assert.Equal(new object[] { 1L, (byte)13 }, new object[] { r.Remaining, r.ReadByte() });
            }
            // Freed only after the using block, because the reader reads from this block until it
            // is disposed.
            Marshal.FreeHGlobal(mem);
            // A stream shorter than asked gives a reader of what it held.
            using (var r = new FastByteReader(new MemoryStream(new byte[] { 7, 0 }), 100))
                Assert.Equal(new object[] { 2L, (short)7 }, new object[] { r.Length, r.ReadInt16() });
        }

        /// <summary>
        /// Bundles a write action, the matching read and the expected value, so the table below
        /// reads one pair per row: Item1 writes, Item2 reads, Item3 is expected.
        /// </summary>
        static Tuple<Action<FastByteWriter>, Func<FastByteReader, object>, object> P(Action<FastByteWriter> w, Func<FastByteReader, object> r, object v)
        {
            return Tuple.Create(w, r, v);
        }

        [Fact]
        public void EveryWriterReaderPairRoundTrips()
        {
            // 40000 elements are more than an 8-bit or a signed 16-bit size can count, and the
            // shift by 12 makes the uint values use more than 16 bits, so the sized arrays are
            // tested near their limits; s32 is kept short for the 8-bit size prefix.
            ushort[] u16 = Enumerable.Range(0, 40000).Select(i => (ushort)i).ToArray();
            uint[] u32 = u16.Select(i => (uint)i << 12).ToArray(), s32 = { 1, 2 };
            // Expected values carry explicit casts because Assert.Equal compares boxed objects
            // here, and a boxed int never equals a boxed byte or short.
            var pairs = new[] {
                P(w => w.WriteByte(200), r => r.ReadByte(), (byte)200),
                P(w => w.WriteSByte(-5), r => r.ReadSByte(), (sbyte)-5),
                P(w => w.WriteBoolByte(true), r => r.ReadByte(), (byte)1),
                P(w => w.WriteUInt16(65000), r => r.ReadUInt16(), (ushort)65000),
                P(w => w.WriteInt16(-300), r => r.ReadInt16(), (short)-300),
                P(w => w.WriteUInt32(4000000000), r => r.ReadUInt32(), 4000000000u),
                P(w => w.WriteInt32(-7), r => r.ReadInt32(), -7),
                P(w => w.WriteUInt64(ulong.MaxValue - 1), r => r.ReadUInt64(), ulong.MaxValue - 1),
                P(w => w.WriteInt64(long.MinValue + 1), r => r.ReadInt64(), long.MinValue + 1),
                P(w => w.WriteSingle(1.5f), r => r.ReadSingle(), 1.5f),
                P(w => w.WriteDouble(-2.25), r => r.ReadDouble(), -2.25),
                P(w => w.Write<short>(-2), r => r.ReadInt16(), (short)-2),
                P(w => w.Write<long>(-3), r => r.ReadInt64(), -3L),
                P(w => w.Write<double>(0.75), r => r.ReadDouble(), 0.75),
                P(w => w.WriteArrayByte(new byte[] { 1, 2 }), r => r.ReadArrayByte(2), new byte[] { 1, 2 }),
                P(w => w.WriteArrayUInt16(u16), r => r.ReadArrayUInt16(40000), u16),
                P(w => w.WriteArrayInt16(new short[] { -1, 2 }), r => r.ReadArrayInt16(2), new short[] { -1, 2 }),
                P(w => w.WriteArrayUInt32(u32), r => r.ReadArrayUInt32(40000), u32),
                P(w => w.WriteArrayInt32(new[] { -1, 2 }), r => r.ReadArrayInt32(2), new[] { -1, 2 }),
                P(w => w.WriteArrayUInt64(new[] { 1UL << 40 }), r => r.ReadArrayUInt64(1), new[] { 1UL << 40 }),
                P(w => w.WriteArrayInt64(new[] { -1L << 40 }), r => r.ReadArrayInt64(1), new[] { -1L << 40 }),
                P(w => w.WriteArraySingle(new[] { 0.5f }), r => r.ReadArraySingle(1), new[] { 0.5f }),
                P(w => w.WriteArrayDouble(new[] { 0.25 }), r => r.ReadArrayDouble(1), new[] { 0.25 }),
                P(w => w.WriteArrayUInt16Size08(new ushort[] { 3, 4 }), r => r.ReadArrayUInt16Size08(), new ushort[] { 3, 4 }),
                P(w => w.WriteArrayUInt16Size16(u16), r => r.ReadArrayUInt16Size16(), u16),
                P(w => w.WriteArrayUInt16Size32(u16), r => r.ReadArrayUInt16Size32(), u16),
                P(w => w.WriteArrayUInt32Size08(s32), r => r.ReadArrayUInt32Size08(), s32),
                P(w => w.WriteArrayUInt32Size16(u32), r => r.ReadArrayUInt32Size16(), u32),
                P(w => w.WriteArrayUInt32Size32(u32), r => r.ReadArrayUInt32Size32(), u32),
                P(w => w.WriteStringAscii("abc"), r => r.ReadStringAsciiz(), "abc"),
                P(w => w.WriteStringAscii(""), r => r.ReadStringAsciiz(), ""),
                P(w => w.WriteStringAsciiSize08("abc"), r => r.ReadStringAsciiSize08(), "abc"),
                P(w => w.WriteStringAsciiSize16(""), r => r.ReadStringAsciiSize16(), ""),
                P(w => w.WriteStringAsciiSize32("abc"), r => r.ReadStringAsciiSize32(), "abc"),
                P(w => w.WriteStringUnicode("čů"), r => r.ReadStringUnicode(), "čů"),
                P(w => w.WriteStringUnicodeSize08("čů"), r => r.ReadStringUnicodeSize08(), "čů"),
                P(w => w.WriteStringUnicodeSize16("čů"), r => r.ReadStringUnicodeSize16(), "čů"),
                P(w => w.WriteStringUnicodeSize32(""), r => r.ReadStringUnicodeSize32(), ""),
            };
            // Each pair gets a fresh 200000-byte writer, enough for the largest row: 40000 uint
            // values plus a 4-byte size, 160004 bytes.
            foreach (var p in pairs)
                using (var w = new FastByteWriter(200000))
                {
                    p.Item1(w);
                    // The reader sees only what AsArray returns, so the Remaining check below
                    // holds only if AsArray yields just the written bytes and each read consumes
                    // exactly what its write produced.
                    using (var r = new FastByteReader(w.AsArray()))
                    {
                        // xUnit compares arrays element by element, so array rows and scalar rows
                        // share this one assert.
                        Assert.Equal(p.Item3, p.Item2(r));
                        Assert.Equal(0, r.Remaining);
                    }
                }
        }

        [Fact]
        public void RepeatedLogLinesAreSuppressedAndCounted()
        {
            // In a domain and a file of its own no other test's line can fall between the repeats.
            AppDomain d = AppDomain.CreateDomain("log", null, AppDomain.CurrentDomain.SetupInformation);
            // Results come back to this domain only through SetData and GetData, since the two
            // domains share no static state.
            d.DoCallBack(LogRepeats);
            // Keeps only the text after the last tab, dropping any prefix columns the logger
            // writes before the message.
            var lines = ((string[])d.GetData("lines")).Select(l => l.Split('\t').Last());
            // The domain is unloaded before the assert so a failure does not leave it loaded.
            AppDomain.Unload(d);
            string m = "repeat";
            // Of 200 identical lines, 5 are written as they are and the other 195 are counted: a
            // summary of 100, then one of 95 written when a different message arrives, before that
            // message.
            Assert.Equal(new[] { m, m, m, m, m, "Last message written 100 times", "Last message written 95 times", "other" }, lines);
        }

        static void LogRepeats()
        {
            // Points this domain's Logger at a fresh temp file so the file holds only the lines
            // logged below.
            typeof(Logger).GetProperty("FileName").SetValue(null, Path.GetTempFileName());
            for (int i = 0; i < 200; i++)
                Logger.Log("repeat");
            Logger.Log("other");
            // Flushes so every line, including the last summary, is in the file before it is read.
            Logger.Flush();
            AppDomain.CurrentDomain.SetData("lines", File.ReadAllLines(Logger.FileName));
            File.Delete(Logger.FileName);
        }

        /// <summary>
        /// Sums the absolute differences of all four components against a 1e-5 tolerance; the
        /// message shows both quaternions.
        /// </summary>
        static void AssertNear(Quaternion e, Quaternion a)
        {
            Assert.True(Math.Abs(e.X - a.X) + Math.Abs(e.Y - a.Y) + Math.Abs(e.Z - a.Z) + Math.Abs(e.W - a.W) < 1e-5f, e + " != " + a);
        }

        [Fact]
        public void QuaternionDivisionUndoesMultiplicationAndRotationsTurnVectors()
        {
            var a = new Quaternion(0.1f, -0.5f, 0.3f, 0.8f);
            var b = new Quaternion(-0.4f, 0.2f, 0.7f, 0.5f);
            // Division must undo multiplication on the right in both orders, through the operator
            // and through Divide alike.
            AssertNear(a, (a / b) * b);
            AssertNear(a, Quaternion.Divide(a, b) * b);
            AssertNear(a, (a * b) / b);
            AssertNear(Quaternion.Identity, Quaternion.K / Quaternion.K);
            // With s = sqrt(0.5), (s,0,0,s) is a quarter turn about X and (0,0,s,s) one about Z,
            // with W as the last component.
            float s = (float)Math.Sqrt(0.5);
            Quaternion x90 = new Quaternion(s, 0, 0, s), z90 = new Quaternion(0, 0, s, s);
            // (1,2,3) turned a quarter about Z gives (-2,1,3); that turned a quarter about X gives
            // (-2,-3,1).
            Float3 v = Quaternion.Transform(new Float3(1, 2, 3), z90);
            Float3 t = Quaternion.Transform(v, x90);
            // The combined rotation must give the same (-2,-3,1) as the two turns applied one
            // after another.
            Float3 c = Quaternion.Transform(new Float3(1, 2, 3), z90 * x90); // the left factor turns first
            // Rounding to 5 decimals removes float noise so exact values can be compared.
            var got = new[] { v, t, c }.SelectMany(f => new[] { f.X, f.Y, f.Z }).Select(f => (float)Math.Round(f, 5));
            Assert.Equal(new[] { -2f, 1, 3, -2, -3, 1, -2, -3, 1 }, got);
            // The turn from one vector to another does not depend on their lengths.
            AssertNear(Quaternion.FromRotationAxis(Float3.DirZ, (float)Math.PI / 2), Quaternion.VectorDiff(new Float3(2, 0, 0), new Float3(0, 2, 0)));
        }

        [Fact]
        public void Float3ParsesWhatItsToStringWrites()
        {
            // The round trip must hold both with the current culture and with the invariant
            // culture given to both calls.
            var f = new Float3(-1.5f, 2.25f, 300);
            Assert.Equal(f, Float3.Parse(f.ToString()));
            Assert.Equal(f, Float3.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            // Int3's text form must parse as a Float3 with the same components.
            Assert.Equal(new Float3(1, -2, 3), Float3.Parse(new Int3(1, -2, 3).ToString()));
        }

        [Fact]
        public void RecordingReplaysEveryCallbackAndEventInOrder()
        {
            // A GUID name gives a path that does not exist yet, since the writer throws
            // IOException on an existing file, as a later test shows.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            var w = new PipeFileWriter(file);
            w.DeviceAttach("dev");
            // Pipes take ids in attach order, so a is 0 and b is 1, which the expected log shows
            // as "pipe+ 0a" and "pipe+ 1b".
            IPipe a = w.PipeAttach("a"), b = w.PipeAttach("b");
            a.Write(new byte[] { 9 }); // not enabled yet: not stored
            w.Enable();
            a.Write(new byte[] { 1 });
            b.Write(new byte[] { 2, 3 });
            // Closing a is recorded as a pipe detach between b's two writes and must replay in
            // that place.
            a.Close();
            b.Write(new byte[] { 4 });
            w.DeviceDetach("dev"); // the last device closes the file
            var log = new List<string>();
            using (var r = new PipeFileReader(file))
            {
                r.DeviceAttached += (id, n) => log.Add("device+ " + n);
                r.DeviceDetached += (id, n) => log.Add("device- " + n);
                r.PipeAttached += (id, n) => log.Add("pipe+ " + id + n);
                r.PipeDetached += (id, n) => log.Add("pipe- " + id);
                // Callbacks are indexed by pipe id and get the written bytes.
                r.ReadedCallBacks[0] = (s, d) => log.Add("0: " + string.Join(",", d));
                r.ReadedCallBacks[1] = (s, d) => log.Add("1: " + string.Join(",", d));
                // Running the receive loop on the test thread means every event has fired before
                // the assert, so the list needs no lock.
                r._ReceiveThread();
            }
            File.Delete(file);
            // The device and pipe attaches made before Enable are still replayed; only the data
            // written before Enable is missing.
            Assert.Equal(new[] { "device+ dev", "pipe+ 0a", "pipe+ 1b", "0: 1", "1: 2,3", "pipe- 0", "1: 4", "device- dev" }, log);
        }

        [Fact]
        public void ReaderReplaysACaptureTheWriterStillHolds()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            var w = new PipeFileWriter(file);
            w.DeviceAttach("dev");
            var log = new List<string>();
            // The reader opens the file while the writer still has it open and must replay what is
            // there so far and stop.
            using (var r = new PipeFileReader(file))
            {
                r.DeviceAttached += (id, n) => log.Add("device+ " + n);
                r._ReceiveThread();
            }
            // Detaching the only device closes the writer's file so it can be deleted.
            w.DeviceDetach("dev");
            File.Delete(file);
            Assert.Equal(new[] { "device+ dev" }, log);
        }

        [Fact]
        public void WritersLeftUndisposedAreFinalizedQuietly()
        {
            // GetTempFileName creates the file, so the writer's constructor must throw, leaving a
            // partly built writer for the finalizer.
            string file = Path.GetTempFileName();
            Assert.Throws<IOException>(() => new PipeFileWriter(file));
            File.Delete(file);
            // Created inside a lambda so no local keeps it reachable; it is never disposed and
            // still holds device "dev" when collected.
            new Action(() => new PipeFileWriter(file).DeviceAttach("dev"))();
            // Without the mends the finalizers' exceptions end the whole test process.
            GC.Collect();
            // Makes the finalizers run here, inside this test, instead of at some later point in
            // the test run.
            GC.WaitForPendingFinalizers();
            File.Delete(file);
        }

        [Fact]
        public void DisposingTheReaderWaitsForItsThread()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // The writer is disposed before reading so the file holds both writes on pipe 0.
            using (var w = new PipeFileWriter(file))
            {
                IPipe p = w.PipeAttach("p");
                w.Enable();
                p.Write(new byte[] { 1 });
                p.Write(new byte[] { 2 });
            }
            var inside = new ManualResetEventSlim();
            var go = new ManualResetEventSlim();
            var r = new PipeFileReader(file);
            // The callback reports that the reader's thread is inside it, then holds that thread
            // until go is set.
            r.ReadedCallBacks[0] = (s, d) => { inside.Set(); go.Wait(); };
            r.Open();
            // Waits until the reader's thread is in the callback, so Dispose starts while a read
            // is under way.
            inside.Wait();
            // Dispose runs on its own thread because it is expected to block until the callback
            // returns, and go is set only from this thread.
            var disposing = new Thread(r.Dispose);
            disposing.Start();
            disposing.Join(200); // lets a Dispose that does not wait close the file under the thread
            // Without the mend the thread now reads the closed file, and its exception ends the
            // whole test process.
            go.Set();
            // Joined without a timeout: Dispose has to return once the callback is released and
            // the thread ends.
            disposing.Join();
            File.Delete(file);
        }

        [Fact]
        public void TcpSoketClientAndServerExchangeDataAndReportConnectionChanges()
        {
            // Binds port 0 to get a free loopback port from the system, then releases it so the
            // server can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            TcpSoket server = TcpSoket.CreateServer(port), client = TcpSoket.CreateClient("127.0.0.1", port);
            // Events arrive on other threads, so each endpoint gets its own blocking queue that
            // the test takes from in order.
            var seen = new Dictionary<TcpSoket, BlockingCollection<string>> { { server, new BlockingCollection<string>() }, { client, new BlockingCollection<string>() } };
            foreach (TcpSoket p in seen.Keys)
            {
                // The sender is the TcpSoket itself, and Connected is read when the event fires,
                // giving "up" or "down".
                p.ConnectedChanged += o => seen[(TcpSoket)o].Add(((TcpSoket)o).Connected ? "up" : "down");
                p.DataReceived += (o, d) => seen[(TcpSoket)o].Add("got " + d[0]);
            }
            // Waits up to 10 seconds per event and returns "nothing" instead of blocking, so a
            // missing event fails the next assert.
            Func<TcpSoket, string> next = p => { string e; return seen[p].TryTake(out e, 10000) ? e : "nothing"; };
            server.Open();
            client.Open();
            Assert.Equal("up", next(server));
            Assert.Equal("up", next(client));
            client.Write(new byte[] { 1 });
            Assert.Equal("got 1", next(server));
            server.Write(new byte[] { 2 });
            Assert.Equal("got 2", next(client));
            // Closing the client must be reported as "down" on both ends.
            client.Close();
            Assert.Equal("down", next(client));
            Assert.Equal("down", next(server));
            client.Open(); // the server listens again after losing its client
            Assert.Equal("up", next(client));
            Assert.Equal("up", next(server));
            // Disposing while connected must also report "down" on each end.
            client.Dispose();
            server.Dispose();
            Assert.Equal("down", next(client));
            Assert.Equal("down", next(server));
        }
    }
}
