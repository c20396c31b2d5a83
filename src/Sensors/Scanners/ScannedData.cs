/*
 * Holds one scan as an array of 3D points with size, probability and color, optionally arranged as
 * a width-by-height grid, and stores it in a text file. SaveToFile writes Comment= and Time=
 * header lines followed by one semicolon-separated row per point. LoadFromFile reads such a file
 * back, rebuilding the point array and the header values. When loading, a time encoded in a Scan-…
 * file name takes precedence over the Time header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Sensors.Scanners
{
  using Ixvalin.Mathematics;

  public class ScannedData
  {
    public string FileName = "";
    public ScannedDataPoint[] Points = null;
    public DateTime Time = System.DateTime.Now;
    public object Params = null;
    public string Comment = "";
    /// <summary>
    /// Grid dimensions set by the two-argument constructor, where Points has
    /// OrganizationW*OrganizationH entries; the size-only constructor leaves both at zero.
    /// </summary>
    public int OrganizationW = 0;
    public int OrganizationH = 0;
    public Placement Placement;

    public ScannedData(int aSize)
    {
      Points = new ScannedDataPoint[aSize];
    }

    public ScannedData(int orgW, int orgH)
    {
      Points = new ScannedDataPoint[orgW * orgH];
      OrganizationW = orgW;
      OrganizationH = orgH;
    }

    public void SaveToFile(string filename)
    {
      FileName = filename;
      // The invariant number format gives '.' as the decimal separator, so LoadFromFile, which
      // parses with the invariant culture, can read the values back.
      var ni = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.InvariantCulture.LCID, true).NumberFormat;
      ni.NumberDecimalDigits = 3;
      using (var tw = new StreamWriter(filename))
      {
        tw.WriteLine("Comment={0}", Comment);
        tw.WriteLine("Time={0}", Time.ToString("yyyyMMdd-HHmmss.fff"));
        // Each row is X;Y;Z;Probability;Size, one line per point.
        foreach (ScannedDataPoint p in Points)
        {
          tw.Write(p.VecX.ToString(ni));
          tw.Write(";");
          tw.Write(p.VecY.ToString(ni));
          tw.Write(";");
          tw.Write(p.VecZ.ToString(ni));
          tw.Write(";");
          tw.Write(p.Probability.ToString(ni));
          tw.Write(";");
          tw.Write(p.Size.ToString(ni));
          tw.Write("\n");
        }
        tw.Flush();
      }
    }

    public static ScannedData LoadFromFile(string filename)
    {
      List<ScannedDataPoint> points = new List<ScannedDataPoint>();

      // This one-element array is replaced by the parsed points at the end.
      var d = new ScannedData(1);
      d.FileName = filename;
      System.Globalization.NumberFormatInfo ni = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
      using (TextReader tr = new StreamReader(filename))
      {
        String s;

        while ((s = tr.ReadLine()) != null)
        {
          // Key lines (Comment=, Time=) hold '=' and are not split into fields, so a comment with
          // ';' in it is not taken for a data row.
          var fields = s.Contains("=") ? new[] { s } : s.Split(';');
          // Four fields mark the older row layout, which is rejected with an exception.
          if (fields.Length == 4)
            throw new Exception("mas stary nepodporovany format souboru, pouzij novy format");

          if (fields.Length == 5)
          {
            // Columns 3 and 4 are swapped to fit the constructor's (x, y, z, size, probability)
            // order, matching the row layout SaveToFile writes.
            points.Add(new ScannedDataPoint(float.Parse(fields[0], ni), float.Parse(fields[1], ni), float.Parse(fields[2], ni), float.Parse(fields[4], ni), float.Parse(fields[3], ni)));
            continue;
          }

          // Splits at the first '=' only, so a comment containing '=' stays whole; lines that are
          // neither data rows nor key=value pairs are skipped.
          fields = s.Split(new char[] { '=' }, 2);
          if (fields.Length != 2)
            continue;

          switch (fields[0])
          {
            case "Comment":
              d.Comment = fields[1];
              break;

            case "Time":
              d.Time = DateTime.ParseExact(fields[1], "yyyyMMdd-HHmmss.fff", System.Globalization.CultureInfo.InvariantCulture);
              break;

            default:
              // Unknown keys are reported to debug output and otherwise ignored.
              System.Diagnostics.Debug.WriteLine("Bad file line: " + s);
              break;
          }
        }
      }
      d.Points = points.ToArray();
      // A name such as Scan-<8 digits>-<6 digits>-<3 digits>.scan overrides the Time header.
      var m = Regex.Match(filename, @"Scan-\d{8}-\d{6}-\d{3}.scan");
      if (m.Success)
        d.Time = DateTime.ParseExact(m.Value.Substring(5, 19), "yyyyMMdd-HHmmss-fff", System.Globalization.CultureInfo.InvariantCulture);
      return d;
    }
  }

  public struct ScannedDataPoint
  {
    public float Size;
    public float Probability;
    public float VecX;
    public float VecY;
    public float VecZ;
    public int Color;

    public ScannedDataPoint(float aX, float aY, float aZ, float aSize, float aProb)
    {
      VecX = aX;
      VecY = aY;
      VecZ = aZ;
      Size = aSize;
      Probability = aProb;
      // Points built here start dark green; a default-constructed point has Color 0.
      Color = System.Drawing.Color.DarkGreen.ToArgb();
    }

    public override string ToString()
    {
      // Formats with the current culture, unlike the file format.
      return "[" + VecX.ToString() + ":" + VecY.ToString() + ":" + VecZ.ToString() + "] r=" + Size.ToString() + " p=" + Probability.ToString();
    }
  }
}
