// Stand-in for the separate 3D model viewer program that ModelGenerator.ShowModel starts with a
// .3dmod file. It reads the file (distX, distY, width, profile count, then width x count Z values)
// and prints what it read instead of showing the model.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ModelViewer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Model viewer: model file not found");
                return 1;
            }
            float[] values = File.ReadAllLines(args[0]).Where(line => line.Trim() != "")
                .Select(line => float.Parse(line, CultureInfo.InvariantCulture)).ToArray();
            int width = (int)values[2], count = (int)values[3];
            float[] z = values.Skip(4).ToArray();
            Console.WriteLine("Model viewer: " + args[0] + ": distX = " + values[0].ToString(CultureInfo.InvariantCulture) +
                ", distY = " + values[1].ToString(CultureInfo.InvariantCulture) + ", " + width + " x " + count + " points");
            if (z.Length != width * count)
            {
                Console.Error.WriteLine("Model viewer: expected " + (width * count) + " Z values, read " + z.Length);
                return 1;
            }
            if (z.Length > 0)
                Console.WriteLine("Model viewer: Z from " + z.Min().ToString(CultureInfo.InvariantCulture) + " to " + z.Max().ToString(CultureInfo.InvariantCulture));
            return 0;
        }
    }
}
