/*
 * Tests how Scanner3D works on its list of stored profiles: calibration, cropping a raised block,
 * correlating two halves, recalculating by a pose offset and writing the model text file. Profile
 * builds synthetic profiles whose x equals the point index, with an optional block raised by 10,
 * and ScanPath builds the robot path a recalculation needs. Private members are reached through
 * reflection, and Capture collects Debug output so the printed normals can be parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using XNA1;
using Xunit;
using ScanPoint = XNA1.Scanner3D.ScanPoint;
using TrajectoryPoint = XNA1.Scanner3D.TrajectoryPoint;

namespace Tests
{
    // Memory rules of Scanner3D: calibration, cropping, correlation, recalculation and export.
    public class Scanner3DMemoryTests
    {
        // One profile: z = baseZ along x = 0..count-1, with the points from blockStart to blockEnd raised by 10.
        static List<ScanPoint> Profile(int count, float y, Func<float, float> baseZ, int blockStart = -1, int blockEnd = -1)
        {
            return Enumerable.Range(0, count).Select(i => new ScanPoint(
                new Vector3(i, y, baseZ(i) + (i >= blockStart && i <= blockEnd ? 10 : 0)), false)).ToList();
        }

        /// <summary>
        /// The first pose has saved = false and is followed by saved poses that step y down by 1
        /// from 540, so ScanPath(n) offers n saved poses for n profiles.
        /// </summary>
        static List<TrajectoryPoint> ScanPath(int saved)
        {
            var points = new List<TrajectoryPoint> { new TrajectoryPoint(50, 540, 440, 0, 0, -90, false) };
            for (int i = 0; i < saved; i++) points.Add(new TrajectoryPoint(50, 540 - i, 440, 0, 0, -90, true));
            return points;
        }

        class Capture : TraceListener
        {
            public readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();
            /// <summary>
            /// Debug output can come from any thread, so the lock keeps writes from mixing inside
            /// the StringBuilder.
            /// </summary>
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        [Fact]
        public void CalibrationSavesMemoryCropsToLowerPlaneAndPrintsItsUnitNormals()
        {
            var scanner = new Scanner3D();
            // a tilted plane z = 100 + 0.05 x + 0.02 y with a raised block; 200 profiles as the calibration path saves
            for (int p = 0; p < 200; p++)
                scanner.Memory.Add(Profile(30, p, x => 100 + 0.05f * x + 0.02f * p, 12, 17));
            var capture = new Capture();
            // Calibration_Step2 writes a file named calibration into the current directory, so the
            // test switches to a fresh folder and restores the old one and the Debug listeners in
            // finally.
            string folder = Path.Combine(Path.GetTempPath(), "calibration-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Debug.Listeners.Add(capture);
            try
            {
                Environment.CurrentDirectory = folder;
                typeof(Scanner3D).GetMethod("Calibration_Step2", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(scanner, new object[] { scanner, EventArgs.Empty });
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Debug.Listeners.Remove(capture);
            }

            // The written file has 31 lines for each 30-point profile.
            Assert.Equal(200 * 31, File.ReadAllLines(Path.Combine(folder, "calibration")).Length);
            // the block and two points each side become two damaged points
            Assert.All(scanner.Memory, profile => Assert.Equal(30 - 11 + 2, profile.Count));
            // The block at 12..17 and the cropping remove indices 9..19, which is 11 points; the
            // two damaged points follow the nine kept points 0..8 at indices 9 and 10.
            Assert.True(scanner.Memory[0][9].Damaged && scanner.Memory[0][10].Damaged);

            // The plane z = 100 + 0.05x + 0.02y has normal (−0.05, −0.02, 1); divided by its
            // length √1.0029 ≈ 1.00145, it gives about (−0.0499, −0.0200, 0.9986).
            float length = (float)Math.Sqrt(0.05 * 0.05 + 0.02 * 0.02 + 1);
            var expected = new[] { -0.05f / length, -0.02f / length, 1 / length };
            var normals = Regex.Matches(capture.Text.ToString(), @"Normal vector [12]: \[(.*), (.*), (.*)\]").Cast<Match>().ToList();
            // Exactly two normals must be printed, and both must match to three decimals.
            Assert.Equal(2, normals.Count);
            foreach (Match normal in normals)
                for (int i = 0; i < 3; i++)
                    Assert.Equal(expected[i], float.Parse(normal.Groups[i + 1].Value, CultureInfo.InvariantCulture), 3);
        }

        [Fact]
        public void CroppingMovesTheBoundsTwoPointsAndDropsOrKeepsProfilesWithoutEdges()
        {
            var scanner = new Scanner3D();
            var profiles = new List<List<ScanPoint>> { Profile(20, 0, x => 0, 8, 13), Profile(20, 1, x => 0) };

            // Only the profile with the block yields an object, and of the block 8..13 only x = 9,
            // 10 and 11 remain.
            var objects = scanner.CropToObject(profiles);
            Assert.Single(objects);
            Assert.Equal(new float[] { 9, 10, 11 }, objects[0].Select(p => p.Point.X));

            // CropToLowerPlane is private; for the block 8..13 it removes indices 5..15 and puts
            // two damaged points (x = 0) in their place at indices 5 and 6, while the flat profile
            // comes back equal to its input.
            var plane = (List<List<ScanPoint>>)typeof(Scanner3D).GetMethod("CropToLowerPlane", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(scanner, new object[] { profiles });
            Assert.Equal(2, plane.Count);
            Assert.Equal(new float[] { 0, 1, 2, 3, 4, 0, 0, 16, 17, 18, 19 }, plane[0].Select(p => p.Point.X));
            Assert.Equal(new[] { 5, 6 }, plane[0].Select((p, i) => p.Damaged ? i : -1).Where(i => i >= 0));
            Assert.Equal(profiles[1], plane[1]);
        }

        [Fact]
        public void CorrelationIsZeroForIdenticalHalvesAndGrowsWithTheirOffset()
        {
            var scanner = new Scanner3D();
            // Each half is three profiles of 13 points at constant height dz, so half(1) and
            // half(2) differ from half(0) by 1 and 2 in z.
            Func<float, List<List<ScanPoint>>> half = dz => Enumerable.Range(0, 3).Select(p => Profile(13, p, x => dz)).ToList();

            Assert.Equal(0, scanner.ComputeCorrelation(half(0), half(0)));
            float near = scanner.ComputeCorrelation(half(0), half(1)), far = scanner.ComputeCorrelation(half(0), half(2));
            Assert.True(near > 0 && far > near);
        }

        [Fact]
        public void RecalculationNeedsOneSavedPoseAProfileAndMovesOnlyUndamagedPointsOfACopy()
        {
            var scanner = new Scanner3D();
            for (int p = 0; p < 3; p++) scanner.Memory.Add(Profile(4, p, x => 5));
            scanner.Memory[0][1] = new ScanPoint(true);

            // Two saved poses for three profiles is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => scanner.RecalculateMemory(new TrajectoryPoint(), ScanPath(2)));

            // the automatic search recalculates a deep copy and starts every trial from the original
            var original = Extensions.Clone(scanner.Memory);
            // A default TrajectoryPoint is a zero offset, so every point must stay within 0.001 of
            // the original (squared distance below 1e-6).
            scanner.RecalculateMemory(new TrajectoryPoint(), ScanPath(3));
            for (int p = 0; p < 3; p++)
                for (int i = 0; i < 4; i++)
                    Assert.True(Vector3.DistanceSquared(original[p][i].Point, scanner.Memory[p][i].Point) < 1e-6);

            // memoryProfile is reset to an untouched copy so the offset run starts from the
            // original points.
            scanner.memoryProfile = Extensions.Clone(original);
            // An x offset of 1 must move point (0, 0, 5) by more than 0.5 (squared distance above
            // 0.25), leave the damaged point at the zero vector and leave the clone as it was.
            scanner.RecalculateMemory(new TrajectoryPoint(1, 0, 0, 0, 0, 0, false), ScanPath(3));
            Assert.True(Vector3.DistanceSquared(original[0][0].Point, scanner.Memory[0][0].Point) > 0.25);
            Assert.Equal(new Vector3(), scanner.Memory[0][1].Point);
            Assert.Equal(new Vector3(0, 0, 5), original[0][0].Point);
        }

        [Fact]
        public void ModelFileHoldsTheHeaderThenReversedZPaddedToTheLongestProfile()
        {
            var scanner = new Scanner3D();
            scanner.Memory.Add(new List<ScanPoint> { new ScanPoint(new Vector3(0, 7, 1), false), new ScanPoint(new Vector3(0.5f, 7, 2), false) });
            scanner.Memory.Add(new List<ScanPoint> { new ScanPoint(new Vector3(0, 7, 3), false) });
            scanner.Memory.Add(new List<ScanPoint> { new ScanPoint(new Vector3(0, 8.5f, 4), false), new ScanPoint(new Vector3(1, 8.5f, 5), false), new ScanPoint(new Vector3(2, 8.5f, 6), false) });
            string file = Path.GetTempFileName();

            scanner.SaveMemoryTXT(file);

            // Expected lines: four header values 0.5, 1.5, 3, 3, then each profile's z reversed
            // and padded with 0 to three values: 2 1 0, 3 0 0, 6 5 4.
            Assert.Equal(new[] { "0.5", "1.5", "3", "3", "2", "1", "0", "3", "0", "0", "6", "5", "4" }, File.ReadAllLines(file));
        }
    }
}
