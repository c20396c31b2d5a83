/*
 * A mutable 3D float vector with component-wise arithmetic, dot and cross products, axis
 * rotations, bounding-box helpers and text conversion. North, East and Up are aliases for Y, X and
 * Z, and FromGpsENU reorders its arguments to match. Instance methods return a new value and leave
 * the receiver unchanged, while UpdateBound writes through ref parameters. Text output uses ':'
 * between fields and invariant culture unless a provider is given, and Parse also accepts the
 * bracketed form that Int3 writes.
 */
using System;
using System.Text;
using System.Globalization;

namespace Ixvalin.Mathematics
{
    /// <summary>
    /// Vektor realnych cisel 3D
    /// </summary>
    public struct Float3
    {
        /// <summary>
        /// Float3 is a struct, so assignments and method arguments copy all three fields; changing
        /// one copy leaves the others as they were.
        /// </summary>
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// The aliases follow east-north-up order: X is east, Y is north and Z is up.
        /// </summary>
        public float North { get { return Y; } set { Y = value; } }
        public float East { get { return X; } set { X = value; } }
        public float Up { get { return Z; } set { Z = value; } }


        public Float3(float aX, float aY, float aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        public Float3(Float3 par)
        {
            X = par.X;
            Y = par.Y;
            Z = par.Z;
        }

        /// <summary>
        /// Int3 components convert to float implicitly, so ints whose magnitude is above 2^24 can
        /// lose precision.
        /// </summary>
        public Float3(Int3 par)
        {
            X = par.X;
            Y = par.Y;
            Z = par.Z;
        }
                
        /// <summary>
        /// Static readonly instances; since Float3 is a struct, reading one yields a copy.
        /// </summary>
        public static readonly Float3 Zero = new Float3(0, 0, 0);
        public static readonly Float3 DirX = new Float3(1, 0, 0);
        public static readonly Float3 DirY = new Float3(0, 1, 0);
        public static readonly Float3 DirZ = new Float3(0, 0, 1);	
		/// <summary>
		/// Compass aliases for the same axes: DirN equals DirY, DirE equals DirX and DirU equals
		/// DirZ, while DirS, DirW and DirD are their negatives.
		/// </summary>
		public static readonly Float3 DirN = new Float3(0, 1, 0);
	    public static readonly Float3 DirS = new Float3(0, -1, 0);
	    public static readonly Float3 DirE = new Float3(1, 0, 0);
	    public static readonly Float3 DirW = new Float3(-1, 0, 0);
	    public static readonly Float3 DirU = new Float3(0, 0, 1);
	    public static readonly Float3 DirD = new Float3(0, 0, -1);

        /// <summary>
        /// The arguments come north first, but the result stores east in X and north in Y. For
        /// example, FromGpsENU(5, 2, 1) gives X=2, Y=5, Z=1.
        /// </summary>
        public static Float3 FromGpsENU(float north, float east, float up)
        {
            return new Float3(east, north, up);
        }

        #region toString parse

        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark, so Parse(string) can read the text
        /// back. For example, (1.5, 2, -3) gives "1.5:2:-3".
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append(X.ToString(CultureInfo.InvariantCulture));
            str.Append(':');
            str.Append(Y.ToString(CultureInfo.InvariantCulture));
            str.Append(':');
            str.Append(Z.ToString(CultureInfo.InvariantCulture));
            return str.ToString();
        }

        public string ToString(char fieldseparator)
        {
            StringBuilder str = new StringBuilder();
            str.Append(X.ToString(CultureInfo.InvariantCulture));
            str.Append(fieldseparator);
            str.Append(Y.ToString(CultureInfo.InvariantCulture));
            str.Append(fieldseparator);
            str.Append(Z.ToString(CultureInfo.InvariantCulture));
            return str.ToString();
        }

        /// <summary>
        /// The numbers follow the provider's format. With a ',' separator and a culture whose
        /// decimal mark is ',', (1.5, 2, 3) prints as "1,5,2,3".
        /// </summary>
        public string ToString(char fieldseparator, IFormatProvider provider)
        {
            StringBuilder str = new StringBuilder();
            str.Append(X.ToString(provider));
            str.Append(fieldseparator);
            str.Append(Y.ToString(provider));
            str.Append(fieldseparator);
            str.Append(Z.ToString(provider));
            return str.ToString();
        }

        /// <summary>
        /// Keeps ':' as the separator but formats the numbers with the given provider, so
        /// Parse(string, provider) with the same provider reads the result.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            StringBuilder str = new StringBuilder();
            str.Append(X.ToString(provider));
            str.Append(':');
            str.Append(Y.ToString(provider));
            str.Append(':');
            str.Append(Z.ToString(provider));
            return str.ToString();
        }

        /// <summary>
        /// Enclosing brackets are optional, so both ToString's "1.5:2:3" and the wrapped form
        /// "[1.5:2:3]" that Int3.ToString writes are read. Extra or missing fields give a
        /// FormatException.
        /// </summary>
        public static Float3 Parse(string str)
        {
            // Trim strips runs of '[' and ']' at both ends only, so "[[1:2:3]]" also parses. A
            // bracket inside the text reaches float.Parse, which throws FormatException.
            str = str.Trim('[', ']');
            // Empty fields are kept, so "1::3" splits into three strings, and float.Parse of the
            // empty middle one throws FormatException.
            string[] strs = str.Split(new char[] { ':' });
            if (strs.Length != 3) throw new FormatException("Nesprávný formát čísla float3");
            return new Float3(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Works like Parse(string), but the numbers are read with the given provider; ':' stays
        /// the field separator whatever the culture.
        /// </summary>
        public static Float3 Parse(string str, IFormatProvider provider)
        {
            str = str.Trim('[', ']');
            string[] strs = str.Split(new char[] { ':' });
            if (strs.Length != 3) throw new FormatException("Nesprávný formát čísla float3");
            return new Float3(float.Parse(strs[0], provider), float.Parse(strs[1], provider), float.Parse(strs[2], provider));
        }

        public static Float3 Parse(string[] strs, int index)
        {
            // Reads three consecutive entries starting at index and ignores any others. For
            // example, index 2 of a 5-element array uses entries 2, 3 and 4, while index 3 fails
            // because 3 + 3 > 5.
            if (index < 0 || index + 3 > strs.Length) throw new FormatException("Nesprávný formát čísla float3");
            return new Float3(float.Parse(strs[index], CultureInfo.InvariantCulture), float.Parse(strs[index + 1], CultureInfo.InvariantCulture), float.Parse(strs[index + 2], CultureInfo.InvariantCulture));
        }

        public static Float3 Parse(string[] strs, int index, IFormatProvider provider)
        {
            if (index < 0 || index + 3 > strs.Length) throw new FormatException("Nesprávný formát čísla float3");
            return new Float3(float.Parse(strs[index], provider), float.Parse(strs[index + 1], provider), float.Parse(strs[index + 2], provider));
        }

        #endregion

        #region comparison

        /// <summary>
        /// A boxed Float3 is unboxed and compared component by component through Equals(Float3);
        /// null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            else if (!(obj is Float3))
                return false;
            else
                return this.Equals((Float3)obj);
        }

        /// <summary>
        /// Sums the three component hashes, so vectors with the same components in a different
        /// order, such as (1,2,3) and (3,2,1), get the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
        }


        /// <summary>
        /// Compares floats exactly: a NaN component makes == false even against itself, and 0.0
        /// equals -0.0.
        /// </summary>
        public static bool operator ==(Float3 lhs, Float3 rhs) { return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z; }
        /// <summary>
        /// By De Morgan's law this equals !(X==X' &amp;&amp; Y==Y' &amp;&amp; Z==Z'), so it is true
        /// when any component differs.
        /// </summary>
        public static bool operator !=(Float3 lhs, Float3 rhs) { return !(lhs.X == rhs.X && lhs.Y == rhs.Y) || !(lhs.Z == rhs.Z); }

        public bool Equals(Float3 other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public static bool Equals(Float3 value1, Float3 value2) { return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z; }

        #endregion

        #region operators

        public static Float3 operator +(Float3 lhs, Float3 rhs) { return new Float3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z); }
        public static Float3 Add(Float3 lhs, Float3 rhs) { return new Float3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z); }

        public static Float3 operator -(Float3 lhs, Float3 rhs) { return new Float3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z); }
        public static Float3 operator -(Float3 rhs) { return new Float3(-rhs.X, -rhs.Y, -rhs.Z); }
        public static Float3 Subtract(Float3 lhs, Float3 rhs) { return new Float3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z); }

        /// <summary>
        /// Scales by a scalar; the Float3 and Int3 overloads below multiply component by component
        /// rather than forming a dot product.
        /// </summary>
        public static Float3 operator *(Float3 lhs, float zoom) { return new Float3(lhs.X * zoom, lhs.Y * zoom, lhs.Z * zoom); }
        public static Float3 Multiply(Float3 lhs, float zoom) { return new Float3(lhs.X * zoom, lhs.Y * zoom, lhs.Z * zoom); }

        public static Float3 operator *(Float3 lhs, Float3 rhs) { return new Float3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }
        public static Float3 Multiply(Float3 lhs, Float3 rhs) { return new Float3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }

        public static Float3 operator *(Float3 lhs, Int3 rhs) { return new Float3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }
        public static Float3 Multiply(Float3 lhs, Int3 rhs) { return new Float3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }

        /// <summary>
        /// Divides by multiplying with the reciprocal, so the last bit can differ from true
        /// division. A zoom of 0 gives an infinite reciprocal, which turns nonzero components into
        /// ±Infinity and zero components into NaN.
        /// </summary>
        public static Float3 operator /(Float3 lhs, float zoom) { zoom = 1 / zoom; return new Float3(lhs.X * zoom, lhs.Y * zoom, lhs.Z * zoom); }
        public static Float3 Divide(Float3 lhs, float zoom) { zoom = 1 / zoom; return new Float3(lhs.X * zoom, lhs.Y * zoom, lhs.Z * zoom); }
        
        #endregion

        /// <summary>
        /// Skalarni soucin dvou vektoru
        /// </summary>
        public static float Dot(Float3 lhs, Float3 rhs) { return (lhs.X * rhs.X) + (lhs.Y * rhs.Y) + (lhs.Z * rhs.Z); }

        /// <summary>
        /// Vektorovy soucin dvou vektoru
        /// </summary>
        public static Float3 Cross(Float3 lhs, Float3 rhs) { return new Float3((lhs.Y * rhs.Z) - lhs.Z * rhs.Y, lhs.Z * rhs.X - lhs.X * rhs.Z, lhs.X * rhs.Y - lhs.Y * rhs.X); }

        /// <summary>
        /// Normalizuje vektor
        /// </summary>
        public static Float3 Normalize(Float3 var) { return var / var.Length(); }

        /// <summary>
        /// Opacne namireny vektor
        /// </summary>
        public static Float3 Inv(Float3 var) { return new Float3(-var.X, -var.Y, -var.Z); }

        /// <summary>
        /// Absolutni hodnota vektoru
        /// </summary>
        public static Float3 Abs(Float3 var) { return new Float3(Math.Abs(var.X), Math.Abs(var.Y), Math.Abs(var.Z)); }

        /// <summary>
        /// Vektor prevracenych hodnot
        /// </summary>
        public static Float3 Reciproc(Float3 var) { return new Float3((var.X != 0) ? 1 / var.X : float.MaxValue, (var.Y != 0) ? 1 / var.Y : float.MaxValue, (var.Z != 0) ? 1 / var.Z : float.MaxValue); }

        /// <summary>
        /// Posuv vektoru o dany vektor
        /// </summary>
        public static Float3 Translate(Float3 lhs, Float3 rhs) { return lhs + rhs; }

        /// <summary>
        /// Rotace vektoru podle osy Y o uhel
        /// </summary>
        public static Float3 RotY(Float3 lhs, float angle)
        {
            // Rotation about Y mixes X and Z, with the angle in radians as Math.Sin expects. For
            // an angle of π/2, (0,0,1) becomes about (1,0,0) and (1,0,0) becomes about (0,0,-1).
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            return new Float3(cosAngle * lhs.X + sinAngle * lhs.Z, lhs.Y, -sinAngle * lhs.X + cosAngle * lhs.Z);
        }

        /// <summary>
        /// Rotace vektoru podle osy X o uhel
        /// </summary>
        public static Float3 RotX(Float3 lhs, float angle) 
        {
            // Rotation about X mixes Y and Z. For an angle of π/2, (0,1,0) becomes about (0,0,-1).
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            return new Float3(lhs.X, cosAngle * lhs.Y + sinAngle * lhs.Z, -sinAngle * lhs.Y + cosAngle * lhs.Z); 
        }

        /// <summary>
        /// Rotace vektoru podle osy Z o uhel
        /// </summary>
        public static Float3 RotZ(Float3 lhs, float angle) 
        {
            // Rotation about Z mixes X and Y. For an angle of π/2, (1,0,0) becomes about (0,-1,0),
            // which is the opposite turn from TransformRotationAxis about (0,0,1).
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            return new Float3(cosAngle * lhs.X + sinAngle * lhs.Y, -sinAngle * lhs.X + cosAngle * lhs.Y, lhs.Z); 
        }

        public static float Sum(Float3 var) { return var.X + var.Y + var.Z; }
        public float Sum() { return X + Y + Z; }


        /// <summary>
        /// The sum of squares is computed in float and only then widened to double for Math.Sqrt.
        /// </summary>
        public static float Length(Float3 var) { return (float)Math.Sqrt(var.X * var.X + var.Y * var.Y + var.Z * var.Z); }
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }


        public static float LengthSquared(Float3 var) { return var.X * var.X + var.Y * var.Y + var.Z * var.Z; }
        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        /// <summary>
        /// The result is a double, but the squares are still summed in float first. Precision
        /// therefore stays at float level, and components above about 1.8e19 overflow to infinity.
        /// </summary>
        public static double LongLength(Float3 var) { return Math.Sqrt(var.X * var.X + var.Y * var.Y + var.Z * var.Z); }
        public double LongLength() { return Math.Sqrt(X * X + Y * Y + Z * Z); }

        /// <summary>
        /// Vraci objem
        /// </summary>
        /// <returns></returns>
        public static float Volume(Float3 var) { return var.X * var.Y * var.Z; }

        /// <summary>
        /// Vraci objem
        /// </summary>
        /// <returns></returns>
        public float Volume() { return  X * Y * Z; }


		/// <summary>
		/// Each of these tests is true if any single component matches; the infinity variants below
		/// work the same way.
		/// </summary>
		public static bool IsNaN(Float3 var) { return float.IsNaN(var.X) || float.IsNaN(var.Y) || float.IsNaN(var.Z); }
        public bool IsNaN() { return float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z); }
        
		public static bool IsInfinity(Float3 var) { return float.IsInfinity(var.X) || float.IsInfinity(var.Y) || float.IsInfinity(var.Z); }
        public bool IsInfinity() { return float.IsInfinity(X) || float.IsInfinity(Y) || float.IsInfinity(Z); }


		public static bool IsNegativeInfinity(Float3 var) { return float.IsNegativeInfinity(var.X) || float.IsNegativeInfinity(var.Y) || float.IsNegativeInfinity(var.Z); }
        public bool IsNegativeInfinity() { return float.IsNegativeInfinity(X) || float.IsNegativeInfinity(Y) || float.IsNegativeInfinity(Z); }


		public static bool IsPositiveInfinity(Float3 var) { return float.IsPositiveInfinity(var.X) || float.IsPositiveInfinity(var.Y) || float.IsPositiveInfinity(var.Z); }
        public bool IsPositiveInfinity() { return float.IsPositiveInfinity(X) || float.IsPositiveInfinity(Y) || float.IsPositiveInfinity(Z); }

        /// <summary>
        /// An exact test: -0.0 counts as zero, but tiny nonzero values do not.
        /// </summary>
        public static bool IsZero(Float3 var) { return var.X == 0 && var.Y == 0 && var.Z == 0; }
        public bool IsZero() { return X == 0 && Y == 0 && Z == 0; }

        /// <summary>
        /// Example: (3,0,4) has length 5 and gives (0.6, 0, 0.8). The zero vector has length 0,
        /// which makes the reciprocal infinite, and each component becomes 0·Infinity = NaN.
        /// </summary>
        public Float3 Normalize() { return this / this.Length(); }
        public Float3 Inv() { return new Float3(-X, -Y, -Z); }
        public Float3 Abs() { return new Float3(Math.Abs(X), Math.Abs(Y), Math.Abs(Z)); }
        /// <summary>
        /// Zero components map to float.MaxValue instead of infinity; -0.0 != 0 is false, so -0.0
        /// also maps there. For example, (2, 0, -4) gives (0.5, MaxValue, -0.25).
        /// </summary>
        public Float3 Reciproc() { return new Float3(X != 0 ? 1 / X : float.MaxValue, Y != 0 ? 1 / Y : float.MaxValue, Z != 0 ? 1 / Z : float.MaxValue); }

        public Float3 Translate(Float3 value) { return new Float3(X + value.X, Y + value.Y, Z + value.Z); }

        /// <summary>
        /// Uses the same formula as the static RotY and returns a new value; the receiver keeps its
        /// components.
        /// </summary>
        public Float3 RotY(float angle)
        {
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            float a = cosAngle * X + sinAngle * Z;
            float c = -sinAngle * X + cosAngle * Z;
            return new Float3(a, Y, c);
        }

        public Float3 RotX(float angle)
        {
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            float a = cosAngle * Y + sinAngle * Z;
            float c = -sinAngle * Y + cosAngle * Z;
            return new Float3(X, a, c);
        }

        public Float3 RotZ(float angle)
        {
            float sinAngle = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            float a = cosAngle * X + sinAngle * Y;
            float b = -sinAngle * X + cosAngle * Y;
            return new Float3(a, b, Z);
        }

        /// <summary>
        /// Each component becomes -1, 0 or 1; Math.Sign throws ArithmeticException for a NaN
        /// component.
        /// </summary>
        public Int3 Sign() { return new Int3(Math.Sign(X), Math.Sign(Y), Math.Sign(Z)); }
        /// <summary>
        /// Rounds toward negative infinity before the cast, so -1.5 gives -2 where a plain cast
        /// would give -1.
        /// </summary>
        public Int3 Floor() { return new Int3((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z)); }

        /// <summary>
        /// Vrati smer s nejmensi absolutni slozkou
        /// </summary>
        public Int3 Smallest()
        {
            // Compares magnitudes, and ties go to the later axis. For example, (-1, 3, 2) gives X,
            // (1, -1, 2) gives Y and (2, 2, 2) gives Z. If x < y but x ≥ z, the code falls through
            // to Z, which is correct because z ≤ x < y.
            float x = Math.Abs(X);
            float y = Math.Abs(Y);
            float z = Math.Abs(Z);

            if (x < y) { if (x < z) return new Int3(1, 0, 0); }
            else if (y < z) return new Int3(0, 1, 0);

            return new Int3(0, 0, 1);
        }

        /// <summary>
        /// Vrati nejvetsi slozku jako vektor v danem kanonickem smeru
        /// </summary>        
        public Int3 Highest()
        {
            // Compares signed values, not magnitudes as Smallest does, and ties go to the later
            // axis. For example, (-5, 1, 0) gives Y and (2, 2, 1) gives Y.
            if (X > Y) { if (X > Z) return new Int3(1, 0, 0); }
            else if (Y > Z) return new Int3(0, 1, 0);

            return new Int3(0, 0, 1);
        }


        /// <summary>
        /// Sets one bit per face of the box from -dim to +dim: bits 0/1 mark X above dim.X or below
        /// -dim.X, bits 2/3 do the same for Y and bits 4/5 for Z. A result of 0 means inside or on
        /// the boundary. For example, with dim (1,1,1), the point (2,0,-3) sets bits 0 and 5,
        /// giving 33.
        /// </summary>
        public byte ClipCode(Float3 dim)
        {
            int ret = 0;
            if (X > dim.X) { ret |= (1 << 0); } else if (X < -dim.X) { ret |= (1 << 1); }
            if (Y > dim.Y) { ret |= (1 << 2); } else if (Y < -dim.Y) { ret |= (1 << 3); }
            if (Z > dim.Z) { ret |= (1 << 4); } else if (Z < -dim.Z) { ret |= (1 << 5); }
            return (byte)ret;
        }

        /// <summary>
        /// Takes the minimum of each component separately, so the result can mix inputs; (1,5,0)
        /// and (3,2,4) give (1,2,0).
        /// </summary>
        public static Float3 GetLowerBound(Float3 lhs, Float3 rhs)
        {
            return new Float3(Math.Min(lhs.X, rhs.X), Math.Min(lhs.Y, rhs.Y), Math.Min(lhs.Z, rhs.Z));
        }

        public static Float3 GetUpperBound(Float3 lhs, Float3 rhs)
        {
            return new Float3(Math.Max(lhs.X, rhs.X), Math.Max(lhs.Y, rhs.Y), Math.Max(lhs.Z, rhs.Z));
        }

        /// <summary>
        /// Widens both corners in place through ref so the box includes var. For example, lower
        /// (0,0,0) and upper (1,1,1) with var (2,-1,0.5) become lower (0,-1,0) and upper (2,1,1).
        /// </summary>
        public static void UpdateBound(ref Float3 lower, ref Float3 uper, Float3 var)
        {
            lower.X = Math.Min(lower.X, var.X);
            lower.Y = Math.Min(lower.Y, var.Y);
            lower.Z = Math.Min(lower.Z, var.Z);

            uper.X = Math.Max(uper.X, var.X);
            uper.Y = Math.Max(uper.Y, var.Y);
            uper.Z = Math.Max(uper.Z, var.Z);
        }

        public bool BoundInside(Float3 lower, Float3 upper)
        {            
            // A strict test, so a point on any face counts as outside; BoundInsideEqual counts the
            // faces as inside. A NaN component makes both return false.
            return X > lower.X && X < upper.X && Y > lower.Y && Y < upper.Y && Z > lower.Z && Z < upper.Z;
        }

        public bool BoundInsideEqual(Float3 lower, Float3 upper)
        {            
            return X >= lower.X && X <= upper.X && Y >= lower.Y && Y <= upper.Y && Z >= lower.Z && Z <= upper.Z;
        }

        /// <summary>
        /// Metoda transformuje osu podle osy a uhlu
        /// </summary>
        public Float3 TransformRotationAxis(Float3 axis, float angle)
        {
            // Builds a unit quaternion (axis·sin(θ/2), cos(θ/2)) and applies its rotation matrix
            // to this vector. A zero axis normalizes to NaN components, and the whole result is
            // then NaN.
            axis = axis.Normalize();
            // Halved because the quaternion's parts use the sine and cosine of half the rotation
            // angle.
            angle *= 0.5f;

            float scale = (float)Math.Sin(angle);
            float cosAngle = (float)Math.Cos(angle);
            axis *= scale;


            // Declared without new; the compiler accepts the return because all three fields are
            // assigned below.
            Float3 PXdest;            
            // The doubled components give the matrix terms directly; for example, 1 - y2y - z2z is
            // 1 - 2(y²+z²) on the diagonal.
            float x2 = 2.0f * axis.X;
            float y2 = 2.0f * axis.Y;
            float z2 = 2.0f * axis.Z;

            float xw2 = cosAngle * x2;//cosAngle*x2
            float yw2 = cosAngle * y2;//cosAngle*y2
            float zw2 = cosAngle * z2;//cosAngle*z2

            float x2x = axis.X * x2;//axis.X*x2
            float x2y = axis.X * y2;//axis.X*y2
            float x2z = axis.X * z2;//axis.X*z2

            float y2y = axis.Y * y2;//axis.Y*y2
            float y2z = axis.Y * z2;//axis.Y*z2
            float z2z = axis.Z * z2;//axis.Z*z2

                        
            // Each assignment is one row of the rotation matrix. Example with axis (0,0,1) and
            // angle π/2: z = sin(π/4) ≈ 0.707, so z2z ≈ 1 and zw2 ≈ 1, and (1,0,0) maps to about
            // (0,1,0).
            PXdest.X =
              X * (1.0f - y2y - z2z)
            + Y * (x2y - zw2)
            + Z * (x2z + yw2);

            PXdest.Y =
              X * (x2y + zw2)
            + Y * (1.0f - x2x - z2z)
            + Z * (y2z - xw2);

            PXdest.Z =
              X * (x2z - yw2)
            + Y * (y2z + xw2)
            + Z * (1.0f - x2x - y2y);
            
            return PXdest;
        }
	}
}
