/*
 * A 3D integer vector with component-wise arithmetic, bit shifts, float scaling that truncates
 * toward zero, and picks of the smallest or largest component. Float inputs are cast, which drops
 * the fraction, so 2.9 becomes 2 and -2.9 becomes -2. ToString writes the bracketed "[x:y:z]" form
 * in invariant culture. Shl is the only method that changes the receiver in place.
 */
using System;
using System.Globalization;

namespace Ixvalin.Mathematics
{    
	/// <summary>
	/// Vektor celych cisel 3D
	/// </summary>
    public struct Int3
    {
        public int X;
        public int Y;
        public int Z;

        /// <summary>
        /// All three properties sum the squares in int before any conversion, so with unchecked
        /// arithmetic, components near 26,755 in magnitude make the sum wrap.
        /// </summary>
        public int LengthSqared { get { return (X * X) + (Y * Y) + (Z * Z); } }
        public float Length { get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public double DoubleLength { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        
		public Int3(int aX, int aY, int aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        /// <summary>
        /// The casts truncate toward zero: (1.7f, -1.7f, 0.2f) gives (1, -1, 0).
        /// </summary>
        public Int3(float aX, float aY, float aZ) : this((int)aX, (int)aY, (int)aZ) {}
        public Int3(Float3 par) { X = (int)par.X; Y = (int)par.Y; Z = (int)par.Z; }
        public Int3(Int3 par) { X = par.X; Y = par.Y; Z = par.Z; }

        public static bool operator ==(Int3 lhs, Int3 rhs) { return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z; }
        public static bool operator !=(Int3 lhs, Int3 rhs) { return !(lhs.X == rhs.X && lhs.Y == rhs.Y) || !(lhs.Z == rhs.Z); }

        /// <summary>
        /// Equals falls back to ValueType's field-by-field comparison, which for three ints gives
        /// the same answer as ==.
        /// </summary>
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Writes the bracketed form, e.g. "[1:-2:3]", which Float3.Parse also reads.
        /// </summary>
        public override string ToString() { return "[" + X.ToString(CultureInfo.InvariantCulture) + ":" + Y.ToString(CultureInfo.InvariantCulture) + ":" + Z.ToString(CultureInfo.InvariantCulture) + "]"; }

        #region operators

        public static Int3 operator +(Int3 lhs, Int3 rhs) { return new Int3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z); }
        public static Int3 Add(Int3 lhs, Int3 rhs) { return new Int3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z); }

        public static Int3 operator -(Int3 lhs, Int3 rhs) { return new Int3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z); }
        public static Int3 Subtract(Int3 lhs, Int3 rhs) { return new Int3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z); }
        public static Int3 operator -(Int3 rhs) { return new Int3(-rhs.X, -rhs.Y, -rhs.Z); }
        public static Int3 Negate(Int3 rhs) { return new Int3(-rhs.X, -rhs.Y, -rhs.Z); }

        /// <summary>
        /// Each product is computed in float and then truncated toward zero: (3, -3, 5) * 0.5f
        /// gives (1, -1, 2).
        /// </summary>
        public static Int3 operator *(Int3 lhs, float zoom) { return new Int3((int)(lhs.X * zoom), (int)(lhs.Y * zoom), (int)(lhs.Z * zoom)); }
        public static Int3 Multiply(Int3 lhs, float zoom) { return new Int3((int)(lhs.X * zoom), (int)(lhs.Y * zoom), (int)(lhs.Z * zoom)); }

        public static Int3 operator *(Int3 lhs, Int3 rhs) { return new Int3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }
        public static Int3 Mutiply(Int3 lhs, Int3 rhs) { return new Int3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z); }
        
        /// <summary>
        /// Dividing by 0 gives infinities or NaN, and casting those to int in an unchecked context
        /// yields an unspecified value rather than an exception.
        /// </summary>
        public static Int3 operator /(Int3 lhs, float zoom) { return new Int3((int)(lhs.X / zoom), (int)(lhs.Y / zoom), (int)(lhs.Z / zoom)); }
        public static Int3 Divide(Int3 lhs, float zoom) { return new Int3((int)(lhs.X / zoom), (int)(lhs.Y / zoom), (int)(lhs.Z / zoom)); }

        public static Int3 operator <<(Int3 lhs, int number) { return new Int3(lhs.X << number, lhs.Y << number, lhs.Z << number); }
        public static Int3 LeftShift(Int3 lhs, int number) { return new Int3(lhs.X << number, lhs.Y << number, lhs.Z << number); }


        /// <summary>
        /// On int, &gt;&gt; is an arithmetic shift, so negative values round toward negative
        /// infinity. For example, (-3, 3, 0) &gt;&gt; 1 gives (-2, 1, 0), while / 2 gives (-1, 1,
        /// 0).
        /// </summary>
        public static Int3 operator >>(Int3 lhs, int number) { return new Int3(lhs.X >> number, lhs.Y >> number, lhs.Z >> number); }
        public static Int3 RightShift(Int3 lhs, int number) { return new Int3(lhs.X >> number, lhs.Y >> number, lhs.Z >> number); }
        #endregion

        /// <summary>
        /// The result is a float, but the products and their sum are computed in int, so overflow
        /// happens before the conversion.
        /// </summary>
        public static float Dot(Int3 varA, Int3 varB) { return varA.X * varB.X + varA.Y * varB.Y + varA.Z * varB.Z; }

        /// <summary>
        /// Unlike * zoom, this keeps the fractions by returning a Float3: (3,-3,5).Mul(0.5f) gives
        /// (1.5,-1.5,2.5).
        /// </summary>
        public Float3 Mul(float zoom) { return new Float3(X * zoom, Y * zoom, Z * zoom); }

        public static float Dot(Int3 varA) { return varA.X * varA.X + varA.Y * varA.Y + varA.Z * varA.Z; }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        /// <summary>
        /// Shifts the fields of this value in place; calling it on a copy leaves the original
        /// unchanged.
        /// </summary>
        public void Shl(int number) { X <<= number; Y <<= number; Z <<= number; }

        public static float Sum(Int3 var) { return var.X + var.Y + var.Z; }
        public float Sum() { return X + Y + Z; }


        /// <summary>
        /// Vrati nejmensi slozku jako vektor v danem kanonickem smeru
        /// </summary>        
        public Int3 Smallest()
        {
            // Compares signed values, not magnitudes as Float3.Smallest does, and ties go to the
            // later axis. For example, (2,2,3) gives Y and (1,1,1) gives Z.
            if (X < Y) { if (X < Z) return new Int3(1, 0, 0); }
            else if (Y < Z) return new Int3(0, 1, 0);

            return new Int3(0, 0, 1);
        }

        /// <summary>
        /// Vrati nejvetsi slozku jako vektor v danem kanonickem smeru
        /// </summary>        
        public Int3 Highest()
        {
            // Uses the same tie rule as Float3.Highest, so (4,4,1) gives Y and equal components
            // give Z.
            if (X > Y) { if (X > Z) return new Int3(1, 0, 0); }
            else if (Y > Z) return new Int3(0, 1, 0);

            return new Int3(0, 0, 1);
        }
        public Int3 Max(Int3 comparand) { return new Int3(Math.Max(X, comparand.X), Math.Max(Y, comparand.Y), Math.Max(Z, comparand.Z)); }

        /// <summary>
        /// Works component by component: (5,-2,0).Min(3,3,3) gives (3,-2,0).
        /// </summary>
        public Int3 Max(int ax, int ay, int az) { return new Int3(Math.Max(X, ax), Math.Max(Y, ay), Math.Max(Z, az)); }
        public Int3 Min(int ax, int ay, int az) { return new Int3(Math.Min(X, ax), Math.Min(Y, ay), Math.Min(Z, az)); }
        /// <summary>
        /// An int product, so large components can wrap just as in LengthSqared.
        /// </summary>
        public int Volume() { return (X * Y * Z); }
    }
}
