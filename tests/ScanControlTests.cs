/*
 * Tests the scanCONTROL wrapper and Scanner3D against a scene read from a temporary text file:
 * connecting over Ethernet, settings that share a device register, reading profiles, placing
 * profile points by a robot pose and saving memory to a file. The static constructor has to run
 * before any test, because it writes the scene file and sets SCANCONTROL_PROFILE and SCANNER_IP in
 * the process environment. Each scanCONTROL test gets its own connected instance from Connected
 * and disposes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Sensors.Scanners.MicroEpsilonSC2750;
using XNA1;
using Xunit;
using static Sensors.Scanners.MicroEpsilonSC2750.scanCONTROL;

namespace Tests
{
    public class ScanControlTests
    {
        // The scene the stand-in measures; it reads SCANCONTROL_PROFILE for every profile.
        static ScanControlTests()
        {
            // A GUID in the name gives each run its own scene file, and each line written below
            // holds one x and one z value.
            string path = Path.Combine(Path.GetTempPath(), "scancontrol-" + Guid.NewGuid() + ".txt");
            // Three points: UpdateActualProfilePlacesPointsByThePose expects the first two as
            // valid points and the third, with z = 5, as damaged.
            File.WriteAllLines(path, new[] { "-12.5 200", "3.25 180.5", "7 5" });
            Environment.SetEnvironmentVariable("SCANCONTROL_PROFILE", path);
            Environment.SetEnvironmentVariable("SCANNER_IP", "127.0.0.1");
        }

        /// <summary>
        /// Fails the calling test at once if the connection is refused, so later asserts never run
        /// on an unconnected scanner.
        /// </summary>
        static scanCONTROL Connected()
        {
            var scan = new scanCONTROL();
            Assert.True(scan.ConnectETH("127.0.0.1"));
            return scan;
        }

        [Fact]
        public void ConnectETH()
        {
            var refused = new scanCONTROL();
            // A refused address makes ConnectETH return false.
            Assert.False(refused.ConnectETH("10.0.41"));
            // No driver handle was created, so the driver knows no interface for it.
            Assert.Equal(InterfaceType.INTF_TYPE_UNKNOWN, refused.Interface);

            var scan = Connected();
            Assert.True(scan.Connected);
            Assert.Equal(InterfaceType.INTF_TYPE_ETHERNET, scan.Interface);
            // A new connection reports the ±50 X range until the range is changed.
            Assert.Equal(XRanges.PLUSMINUS_50, scan.XRange);
            Assert.Contains("127.0.0.1", GetAvailableDevices(InterfaceType.INTF_TYPE_ETHERNET));
            Assert.Empty(GetAvailableDevices(InterfaceType.INTF_TYPE_SERIAL));
            // Connecting an instance that is already connected returns false.
            Assert.False(scan.ConnectETH("127.0.0.1"));
            scan.Dispose();
        }

        [Fact]
        public void SettingsSharingARegisterKeepEachOthersBits()
        {
            var scan = Connected();
            scan.AmbientLightSupression = true;
            scan.VideoFilter = true;
            // 1030 does not fit the threshold bits and reads back as 6 (1030 − 1024); clearing
            // AmbientLightSupression afterwards must leave that value and VideoFilter as they
            // were.
            scan.ReflectionThreshold = 1030;
            scan.AmbientLightSupression = false;
            Assert.Equal(6u, scan.ReflectionThreshold);
            Assert.False(scan.AmbientLightSupression);
            Assert.True(scan.VideoFilter);

            // The filters, X range and invalid-points filter are written in an interleaved order,
            // so the second write to AverageFilter must keep the other three values it shares a
            // register with.
            scan.AverageFilter = NumSamples.SAMPLES_5;
            scan.MedianFilter = NumSamples.SAMPLES_3;
            scan.XRange = XRanges.PLUSMINUS_10;
            scan.InvalidPointsFilter = true;
            scan.AverageFilter = NumSamples.SAMPLES_7;
            Assert.Equal(NumSamples.SAMPLES_7, scan.AverageFilter);
            Assert.Equal(NumSamples.SAMPLES_3, scan.MedianFilter);
            Assert.Equal(XRanges.PLUSMINUS_10, scan.XRange);
            Assert.True(scan.InvalidPointsFilter);

            // Turning AutoShutter on and then setting a shutter time keeps both values.
            scan.AutoShutter = true;
            scan.ShutterTime = 300;
            Assert.True(scan.AutoShutter);
            Assert.Equal(300u, scan.ShutterTime);
            scan.Dispose();
        }

        [Fact]
        public void GetValuesReturnsTheScenePoints()
        {
            var scan = Connected();
            // Resolution 4 asks for one point more than the scene's three lines, and the extra
            // point reads as (0, 0).
            scan.Resolution = 4;
            Assert.Null(scan.GetValues()); // not measuring yet
            scan.StartMeas();
            XZpoint[] points = scan.GetValues();
            Assert.Equal(new[] { -12.5, 3.25, 7, 0 }, Array.ConvertAll(points, p => p.X));
            Assert.Equal(new[] { 200, 180.5, 5, 0 }, Array.ConvertAll(points, p => p.Z));
            // GetValues stores the very array it returns in SensorMeasValue.
            Assert.Same(points, scan.SensorMeasValue);
            scan.Dispose();
        }

        [Fact]
        public void StartMeasRefusedByTheDeviceReturnsFalse()
        {
            var scan = Connected();
            // After Disconnect the device refuses StartMeas; neither the Measuring flag nor the
            // OnMeasureStart event may react to that refused start.
            scan.Disconnect();
            int started = 0;
            scan.OnMeasureStart += (s, e) => started++;
            Assert.False(scan.StartMeas());
            Assert.False(scan.Measuring);
            Assert.Equal(0, started);
            scan.Dispose();
        }

        [Fact]
        public void UpdateActualProfilePlacesPointsByThePose()
        {
            // No robot is connected here: the scanner is set up by the private InitScanner and
            // the pose a CurPosP reply would store is written into the fields.
            var scanner = new Scanner3D();
            // InitScanner is private, so reflection calls it; the asserted OutputText is the
            // settings line it writes.
            typeof(Scanner3D).GetMethod("InitScanner", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scanner, null);
            Assert.Equal("scanCONTROL: threshold = 128, shutter = 100 (MAN), idle = 2200", scanner.OutputText);
            // Worked example: with this pose a scene point (x, z) lands at (50, 540 + x, 440 − z),
            // so (−12.5, 200) gives (50, 527.5, 240) and (3.25, 180.5) gives (50, 543.25, 259.5).
            var pose = new Dictionary<string, float> { ["realX"] = 50, ["realY"] = 540, ["realZ"] = 440, ["realU"] = 90, ["realV"] = 0, ["realW"] = -90 };
            foreach (var field in pose)
                typeof(Scanner3D).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scanner, field.Value);

            scanner.UpdateActualProfile();
            List<Scanner3D.ScanPoint> profile = scanner.ActualProfile;
            // Each profile has 640 points although the scene has three lines; the points past them
            // are damaged, as the check on the last one shows.
            Assert.Equal(640, profile.Count);
            AssertPoint(new Vector3(50, 527.5f, 240), profile[0].Point);
            AssertPoint(new Vector3(50, 543.25f, 259.5f), profile[1].Point);
            Assert.False(profile[0].Damaged || profile[1].Damaged);
            Assert.True(profile[2].Damaged && profile[639].Damaged); // z = 5, then no reflection
        }

        static void AssertPoint(Vector3 expected, Vector3 actual)
        {
            // Compared to three decimal places, because float arithmetic on the pose does not give
            // exact values.
            Assert.Equal(expected.X, actual.X, 3);
            Assert.Equal(expected.Y, actual.Y, 3);
            Assert.Equal(expected.Z, actual.Z, 3);
        }

        [Fact]
        public void MemoryFileRoundTrip()
        {
            var saved = new Scanner3D();
            // Two profiles of different lengths with one damaged point, so the round trip has to
            // keep both the lengths and the damage flags.
            saved.Memory.Add(new List<Scanner3D.ScanPoint> { new Scanner3D.ScanPoint(new Vector3(1.5f, -2.25f, 300), false), new Scanner3D.ScanPoint(true) });
            saved.Memory.Add(new List<Scanner3D.ScanPoint> { new Scanner3D.ScanPoint(new Vector3(10, 20.125f, -30), false) });
            string file = Path.GetTempFileName();
            saved.SaveMemoryToFile(file);

            var loaded = new Scanner3D();
            loaded.LoadMemoryFromFile(file);
            File.Delete(file);
            // Profile lengths 2 and 1 must survive loading.
            Assert.Equal(new[] { 2, 1 }, loaded.Memory.ConvertAll(p => p.Count));
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < saved.Memory[i].Count; j++)
                {
                    Assert.Equal(saved.Memory[i][j].Damaged, loaded.Memory[i][j].Damaged);
                    AssertPoint(saved.Memory[i][j].Point, loaded.Memory[i][j].Point);
                }
        }
    }
}
