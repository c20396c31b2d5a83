/*
 * Holds robot coordinates as bounded numbers. Each Coord keeps a value plus a minimum, a maximum
 * and a fallback value. Check reports whether the value lies within the inclusive range and can
 * reset it to the fallback. XYZ groups six Coords for the axes X through W, and JntAngl groups six
 * for joints J1 to J6. Both build their per-axis Coords in InitBounds before assigning any value,
 * so every constructor calls it first. Their CheckCoord methods check all six axes together.
 */
using System;
using EpsonC3Com;

namespace EpsonC3Com
{
	public class RobCoord
	{
		public class Coord
		{
			/// <summary>
			/// With only the single-argument constructor, min, max and norm stay 0, so Check fails
			/// for any value below or above 0.
			/// </summary>
			private double val, min, max, norm;
			// Constructors
			public Coord(double inCoord)
			{
				val = inCoord;
			}

			public Coord(double minVal, double maxVal, double normVal)
			{
				min = minVal;
				max = maxVal;
				norm = normVal;
				val = normVal;
			}

			public Coord(double inCoord, double minVal, double maxVal, double normVal)
			{
				min = minVal;
				max = maxVal;
				norm = normVal;
				val = inCoord;
			}

			/// <summary>
			/// Changes only the limits; the current value is kept and is not rechecked until Check
			/// runs.
			/// </summary>
			public void SetBound(double minVal, double maxVal, double normVal)
			{
				min = minVal;
				max = maxVal;
				norm = normVal;
			}

			public double Real
			{
				get { return val; }
				set { val = value; }
			}

			public string Str
			{
				get { return val.ToString(System.Globalization.CultureInfo.InvariantCulture); }
				set { val = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture); }
			}

			/// <summary>
			/// Bounds are inclusive. For X (-400..400), 450 fails; with normalize it becomes 0 and
			/// the call still returns false.
			/// </summary>
			public bool Check(bool normalize)
			{
				if ((val < min) | (val > max))
				{
					if (normalize)
						val = norm;
					return false;
				}
				else
					return true;
			}
		}

		public class XYZ
		{
			public enum CoordName { X, Y, Z, U, V, W };

			/// <summary>
			/// Every constructor calls InitBounds, which replaces these nulls, so the fields are
			/// never null after construction.
			/// </summary>
			public RobCoord.Coord x = null, y = null, z = null, u = null, v = null, w = null;

			public XYZ()
			{
				InitBounds();
			}

			public XYZ(double xI, double yI, double zI)
			{
				InitBounds();
				x.Real = xI;
				y.Real = yI;
				z.Real = zI;
				u.Real = 0.0; v.Real = 0.0; w.Real = 0.0;
			}

			public XYZ(double xI, double yI, double zI, double uI, double vI, double wI)
			{
				InitBounds();
				x.Real = xI;
				y.Real = yI;
				z.Real = zI;
				u.Real = uI; v.Real = vI; w.Real = wI;
			}

			/// <summary>
			/// Returns a new pose with X and V negated and the other axes copied. For example, (10,
			/// 250, 5, 0, 30, 0) gives (-10, 250, 5, 0, -30, 0). The new pose gets default bounds
			/// and is not checked.
			/// </summary>
			public RobCoord.XYZ ConvertTool()
			{
				return new RobCoord.XYZ(-x.Real, y.Real, z.Real, u.Real, -v.Real, w.Real);
			}

			/// <summary>
			/// Checks every axis even after a failure, so with normalize all out-of-range axes are
			/// reset, not just the first.
			/// </summary>
			public bool CheckCoord(bool normalize)
			{
				bool ok = true;
				if (!x.Check(normalize)) ok = false;
				if (!y.Check(normalize)) ok = false;
				if (!z.Check(normalize)) ok = false;
				if (!u.Check(normalize)) ok = false;
				if (!v.Check(normalize)) ok = false;
				if (!w.Check(normalize)) ok = false;

				return ok;
			}

			/// <summary>
			/// Y's fallback 200 equals its minimum, so a default pose has Y at its lower edge while
			/// the other axes sit at 0.
			/// </summary>
			private void InitBounds()
			{
				x = new Coord(-400, 400, 0);
				y = new Coord(200, 450, 200);
				z = new Coord(0, 400, 0);
				u = new Coord(-180, 180, 0);
				v = new Coord(-180, 180, 0);
				w = new Coord(-180, 180, 0);
			}

			private void SetBounds(CoordName numCoord, double minVal, double maxVal, double normVal)
			{
				switch (numCoord)
				{
					case CoordName.X:
						x.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.Y:
						y.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.Z:
						z.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.U:
						u.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.V:
						v.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.W:
						w.SetBound(minVal, maxVal, normVal);
						break;
				}
			}
		}

		public class JntAngl
		{
			public enum CoordName { J1, J2, J3, J4, J5, J6 };

			public RobCoord.Coord J1, J2, J3, J4, J5, J6;

			public JntAngl()
			{
				InitBounds();
			}

			public JntAngl(double J1in, double J2in, double J3in, double J4in, double J5in, double J6in)
			{
				InitBounds();
				J1.Real = J1in;
				J2.Real = J2in;
				J3.Real = J3in;
				J4.Real = J4in;
				J5.Real = J5in;
				J6.Real = J6in;
			}

			/// <summary>
			/// An array whose length is not six leaves every joint at 0; a null array throws
			/// NullReferenceException.
			/// </summary>
			public JntAngl(double[] JntIn)
			{
				InitBounds();

				if (JntIn.Length == 6)
				{
					J1.Real = JntIn[0];
					J2.Real = JntIn[1];
					J3.Real = JntIn[2];
					J4.Real = JntIn[3];
					J5.Real = JntIn[4];
					J6.Real = JntIn[5];
				}
			}

			public bool CheckCoord(bool normalize)
			{
				bool ok = true;
				if (!J1.Check(normalize)) ok = false;
				if (!J2.Check(normalize)) ok = false;
				if (!J3.Check(normalize)) ok = false;
				if (!J4.Check(normalize)) ok = false;
				if (!J5.Check(normalize)) ok = false;
				if (!J6.Check(normalize)) ok = false;

				return ok;
			}

			/// <summary>
			/// Being public, a later call replaces all six Coords and so resets every joint value
			/// to 0.
			/// </summary>
			public void InitBounds()
			{
				J1 = new Coord(-170, 170, 0);
				J2 = new Coord(-160, 65, 0);
				J3 = new Coord(-51, 225, 0);
				J4 = new Coord(-200, 200, 0);
				J5 = new Coord(-135, 135, 0);
				J6 = new Coord(-360, 360, 0);
			}

			private void SetBounds(CoordName numCoord, double minVal, double maxVal, double normVal)
			{
				switch (numCoord)
				{
					case CoordName.J1:
						J1.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.J2:
						J2.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.J3:
						J3.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.J4:
						J4.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.J5:
						J5.SetBound(minVal, maxVal, normVal);
						break;
					case CoordName.J6:
						J6.SetBound(minVal, maxVal, normVal);
						break;
				}
			}
		}
	}
}
