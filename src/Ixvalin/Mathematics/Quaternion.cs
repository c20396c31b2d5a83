using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Ixvalin.Mathematics
{
    ///<summary>An efficient realisation of quaternion
    ///for calculation of 3D transformation.</summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        /// <summary>x-axis componentof quaternion.</summary>
        public float X;
        /// <summary>y-axis componentof quaternion</summary>
        public float Y;
        /// <summary>z-axis componentof quaternion</summary>
        public float Z;
        /// <summary>angular component of quaternion</summary>
        public float W;

        /// <summary>
        /// Constructs a quaternion from 4 floating point components
        /// </summary>
        /// <param name="ax">x-axis component</param>
        /// <param name="ay">y-axis component</param>
        /// <param name="az">z-axis component</param>
        /// <param name="aw">angular component</param>
        public Quaternion(float ax, float ay, float az, float aw)
        {
            this.X = ax;
            this.Y = ay;
            this.Z = az;
            this.W = aw;
        }

        /// <summary>
        /// Constructs a quaternion from 3-component vector and angular component.
        /// </summary>
        /// <param name="axis">x, y and z components</param>
        /// <param name="aw">angular component</param>
        public Quaternion(Float3 axis, float aw)
        {
            this.X = axis.X;
            this.Y = axis.Y;
            this.Z = axis.Z;
            this.W = aw;
        }

        /// <summary>
        /// The axis components land in rotated slots (dir.X goes to Z, dir.Y to X, dir.Z to Y), so
        /// this does not match the usual X-to-X mapping. For a unit axis the result has length one,
        /// because sin² + cos² = 1.
        /// </summary>
        public static Quaternion FromRotationAxis(
            Float3 dir, float angle
        )
        {
            // Quaternions encode half the rotation angle, so for a 90-degree turn (π/2) the sine
            // and cosine are taken of π/4.
            angle *= 0.5f; //angle/2
            float si = (float)Math.Sin(angle);
            Quaternion q;
            q.Z = si * dir.X;
            q.X = si * dir.Y;
            q.Y = si * dir.Z;
            q.W = (float)Math.Cos(angle);
            return q;
        }

        [Obsolete("Nepouzivat")]
        public static Quaternion Gravity(
            Float3 dir
        )
        {
            Quaternion q;
            q.Z = -dir.Y;
            q.X = -dir.X;
            q.Y = 0.0f;
            // W is the vector length minus its Z component. For a vector pointing straight along
            // +Z this is zero, and so is the whole quaternion.
            q.W = dir.Length() - dir.Z;
            return q;
        }

        [Obsolete("Nepouzivat")]
        public static Quaternion VectorDiff(
            Float3 a, Float3 b
        )
        {
            // The cross product is stored with the same rotated slot order as FromRotationAxis.
            Float3 cross = Float3.Cross(a, b);
            float w = Float3.Dot(a, b) + 
                (float)Math.Sqrt(a.LengthSquared() * b.LengthSquared());
            Quaternion q;
            q.Z = cross.X;
            q.X = cross.Y;
            q.Y = cross.Z;
            q.W = w;
            // A zero-length result (all components zero) makes this reciprocal infinite and every
            // component NaN.
            float m_inv = 1.0f / q.Length();
            q.W *= m_inv;
            q.Z *= m_inv;
            q.X *= m_inv;
            q.Y *= m_inv;
            return q;
        }

        /// <summary>
        /// Add quaternions.
        /// </summary>
        public static Quaternion operator +(Quaternion c1, Quaternion c2)
        {
            Quaternion q;
            q.Z = c1.Z + c2.Z;
            q.X = c1.X + c2.X;
            q.Y = c1.Y + c2.Y;
            q.W = c1.W + c2.W;
            return q;
        }

        /// <summary>
        /// Subtract quaternions.
        /// </summary>
        public static Quaternion operator -(Quaternion c1, Quaternion c2)
        {
            Quaternion q;
            q.Z = c1.Z - c2.Z;
            q.X = c1.X - c2.X;
            q.Y = c1.Y - c2.Y;
            q.W = c1.W - c2.W;
            return q;
        }

        public static Quaternion operator *(Quaternion c1, Quaternion c2)
        {
            Quaternion res;
            float left_rw = c1.X * c2.X;
            float left_rx = c1.X * c2.Y;
            float left_ry = c1.X * c2.Z;
            float left_rz = c1.X * c2.W;

            float left_zw = c1.Y * c2.X;
            float left_zx = c1.Y * c2.Y;
            float left_zy = c1.Y * c2.Z;
            float left_zz = c1.Y * c2.W;

            float left_yw = c1.Z * c2.X;
            float left_yx = c1.Z * c2.Y;
            float left_yy = c1.Z * c2.Z;
            float left_yz = c1.Z * c2.W;

            float left_xw = c1.W * c2.X;
            float left_xx = c1.W * c2.Y;
            float left_xy = c1.W * c2.Z;
            float left_xz = c1.W * c2.W;

            // Each component combines four of the sixteen products. The signs encode the
            // cross-product term, so changing any one of them alters the handedness of composed
            // rotations.
            res.X = left_xw + left_rz - left_zy + left_yx;
            res.Y = left_xx + left_ry + left_zz - left_yw;
            res.Z = left_xy - left_rx + left_zw + left_yz;
            // The real part is w1*w2 minus the dot product of the two vector parts.
            res.W = left_xz - left_rw - left_zx - left_yy;

            return res;
        }

        public static Quaternion operator *(Quaternion c1, float scale)
        {
            Quaternion q;
            q.X = c1.X * scale;
            q.Y = c1.Y * scale;
            q.Z = c1.Z * scale;
            q.W = c1.W * scale;
            return q;
        }

        public static Quaternion operator *(float scale, Quaternion c1)
        {
            Quaternion q;
            q.X = c1.X * scale;
            q.Y = c1.Y * scale;
            q.Z = c1.Z * scale;
            q.W = c1.W * scale;
            return q;
        }

        /// <summary>
        /// Dividing by zero gives infinities or NaN per component; no check is made.
        /// </summary>
        public static Quaternion operator /(Quaternion c1, float iscale)
        {
            Quaternion q;
            q.X = c1.X / iscale;
            q.Y = c1.Y / iscale;
            q.Z = c1.Z / iscale;
            q.W = c1.W / iscale;
            return q;
        }

        [Obsolete("Funkce vyzaduje overeni")]
        public static Quaternion operator /(Quaternion c1, Quaternion c2)
        {
            // This is the squared norm of c2, not its length. It is inverted once so the four
            // components below only need multiplications.
            float c2length = c2.W * c2.W + c2.Z * c2.Z + c2.X * c2.X + c2.Y * c2.Y;
            // A zero c2 makes this infinite, and the result becomes NaN or infinity.
            c2length = 1.0f / c2length;
            Quaternion q;
            q.W = (c2.W * c1.W + c2.Z * c1.Z + c2.X * c1.X + c2.Y * c1.Y) * c2length;
            q.Z = (c2.W * c1.Z - c2.Z * c1.W - c2.X * c1.Y + c2.Y * c1.X) * c2length;
            q.X = (c2.W * c1.X + c2.Z * c1.Y - c2.X * c1.W - c2.Y * c1.Z) * c2length;
            q.Y = (c2.W * c1.Y - c2.Z * c1.X + c2.X * c1.Z - c2.Y * c1.W) * c2length;
            return q;
        }

        public static Quaternion operator -(Quaternion c1)
        {
            Quaternion q;
            q.X = -c1.X;
            q.Y = -c1.Y;
            q.Z = -c1.Z;
            q.W = -c1.W;
            return q;
        }

        /// <summary>Compares the members of two quaternions.</summary>
        /// <param name="left">Left quaternion.</param>
        /// <param name="right">Right quaternion.</param>
        /// <returns>True, when quaternions are identical; false otherwise.</returns>
        public static bool operator ==(Quaternion left, Quaternion right)
        {
            // Exact float comparison, so values that differ only by rounding compare unequal.
            // Because NaN never equals itself, a quaternion holding NaN is unequal to itself.
            return Ixvalin.Mathematics.Quaternion.Equals(left, right);
        }

        /// <summary>Compares the members of two quaternions.
        /// It is opposite to Equality function.</summary>
        /// <param name="left">Left quaternion.</param>
        /// <param name="right">Right quaternion.</param>
        /// <returns>True, when quaternions are unidentical; false otherwise.</returns>
        public static bool operator !=(Quaternion left, Quaternion right)
        {
            return !Ixvalin.Mathematics.Quaternion.Equals(left, right);
        }

        /// <summary>
        /// Quaternion with all components set to zero.
        /// </summary>
        public static readonly Quaternion
            Zero = new Quaternion(0f, 0f, 0f, 0f);

        /// <summary>
        /// Identity quaternion, representing no rotation.
        /// </summary>
        public static readonly Quaternion
            Identity = new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// Unit quaternion of the i axis.
        /// </summary>
        public static readonly Quaternion
            I = new Quaternion(1f, 0f, 0f, 0f);

        /// <summary>
        /// Unit quaternion of the j axis.
        /// </summary>
        public static readonly Quaternion
            J = new Quaternion(0f, 1f, 0f, 0f);

        /// <summary>
        /// Unit quaternion of the k axis.
        /// </summary>
        public static readonly Quaternion
            K = new Quaternion(0f, 0f, 1f, 0f);

        /// <summary>
        /// Calculates the size of quaternion.
        /// </summary>
        /// <param name="c1">Quaternion to calculate.</param>
        /// <returns>Quaterion size.</returns>
        public static float Length(Quaternion c1)
        {
            return (float)Math.Sqrt(c1.X * c1.X + c1.Y * c1.Y + c1.Z * c1.Z + c1.W * c1.W);
        }

        /// <summary>
        /// Calculates the size of quaternion.
        /// It is quatere size-calc funtions,
        /// with more optimized output, cause
        /// it doesn't contain squart operation
        /// to return actual lenght of quaterion.
        /// </summary>
        /// <param name="c1">Quaternion to calculate.</param>
        /// <returns>Quaterion size.</returns>
        public static float LengthSquared(Quaternion c1)
        {
            // Avoids the square root, which makes it cheaper for comparing magnitudes. The value
            // is the length squared, for example 4 for (0,0,0,2).
            return c1.X * c1.X + c1.Y * c1.Y + c1.Z * c1.Z + c1.W * c1.W;
        }

        /// <summary>
        /// Trasnforms quaterion to ideal unit.
        /// </summary>
        /// <param name="c1">Quaternion to transform.</param>
        /// <returns>Normalized qauternion.</returns>
        public static Quaternion Normalize(Quaternion c1)
        {
            // The zero quaternion gives an infinite factor and NaN components. A unit quaternion
            // passes through unchanged apart from rounding.
            float f = 1.0f / (float)Math.Sqrt(c1.W * c1.W + c1.X * c1.X + c1.Y * c1.Y + c1.Z * c1.Z);
            Quaternion q;
            q.X = c1.X * f;
            q.Y = c1.Y * f;
            q.Z = c1.Z * f;
            q.W = c1.W * f;
            return q;
        }

        /// <summary>
        /// Negates all components of the quaternion.
        /// </summary>
        /// <param name="c1">Quaternion to negate.</param>
        /// <returns>Quaterion that contain values opposite to c1.</returns>
        public static Quaternion Negate(Quaternion c1)
        {
            Quaternion q;
            q.X = -c1.X;
            q.Y = -c1.Y;
            q.Z = -c1.Z;
            q.W = -c1.W;
            return q;
        }

        /// <summary>
        /// Conujgates the quaternion by negation its
        /// axises and keeping angular value.
        /// </summary>
        /// <param name="c1">Quaternion to conjugate.</param>
        /// <returns>Conjugated quaternion</returns>
        public static Quaternion Conjugate(Quaternion c1)
        {
            Quaternion q;
            q.X = -c1.X;
            q.Y = -c1.Y;
            q.Z = -c1.Z;
            q.W = c1.W;
            return q;
        }

        /// <summary>
        /// Calculates the inverse of quaternion as its conjugate
        /// divided by the squared length of quaternion.
        /// </summary>
        /// <param name="c1">Quaternion to inverse.</param>
        /// <returns>Inversed quaterion</returns>
        public static Quaternion Inverse(Quaternion c1)
        {
            // Dividing the conjugate by the squared norm gives q*Inverse(q) = Identity for any
            // nonzero q. For a unit quaternion this equals Conjugate.
            float f = 1.0f / (c1.W * c1.W + c1.X * c1.X + c1.Y * c1.Y + c1.Z * c1.Z);
            Quaternion q;
            q.X = -c1.X * f;
            q.Y = -c1.Y * f;
            q.Z = -c1.Z * f;
            q.W = c1.W * f;
            return q;
        }

        /// <summary>
        /// Adds quaternions.
        /// </summary>
        /// <param name="c1">First quaternion to add.</param>
        /// <param name="c2">Second quaternion to add.</param>
        /// <returns>Sum of the quaterions.</returns>
        public static Quaternion Add(Quaternion c1, Quaternion c2)
        {
            Quaternion q;
            q.Z = c1.Z + c2.Z;
            q.X = c1.X + c2.X;
            q.Y = c1.Y + c2.Y;
            q.W = c1.W + c2.W;
            return q;
        }

        /// <summary>
        /// Substracts quaternions.
        /// </summary>
        /// <param name="c1">Quaternion to subtract from.</param>
        /// <param name="c2">Quaternion to subtract.</param>
        /// <returns>Subtraction-based result.</returns>
        public static Quaternion Subtract(Quaternion c1, Quaternion c2)
        {
            Quaternion q;
            q.Z = c1.Z - c2.Z;
            q.X = c1.X - c2.X;
            q.Y = c1.Y - c2.Y;
            q.W = c1.W - c2.W;
            return q;
        }

        /// <summary>
        /// Calulates the product of two quaternions.
        /// </summary>
        /// <param name="c1">First quaterion.</param>
        /// <param name="c2">Second quaterion.</param>
        /// <returns>The product of two quaternions.</returns>
        public static Quaternion Multiply(Quaternion c1, Quaternion c2)
        {
            Quaternion res;
            float left_rw = c1.X * c2.X;
            float left_rx = c1.X * c2.Y;
            float left_ry = c1.X * c2.Z;
            float left_rz = c1.X * c2.W;

            float left_zw = c1.Y * c2.X;
            float left_zx = c1.Y * c2.Y;
            float left_zy = c1.Y * c2.Z;
            float left_zz = c1.Y * c2.W;

            float left_yw = c1.Z * c2.X;
            float left_yx = c1.Z * c2.Y;
            float left_yy = c1.Z * c2.Z;
            float left_yz = c1.Z * c2.W;

            float left_xw = c1.W * c2.X;
            float left_xx = c1.W * c2.Y;
            float left_xy = c1.W * c2.Z;
            float left_xz = c1.W * c2.W;

            res.X = left_xw + left_rz - left_zy + left_yx;
            res.Y = left_xx + left_ry + left_zz - left_yw;
            res.Z = left_xy - left_rx + left_zw + left_yz;
            res.W = left_xz - left_rw - left_zx - left_yy;

            return res;
        }

        /// <summary>
        /// Scales the values of a quaternion.
        /// </summary>
        /// <param name="c1">An input quaternion to scale.</param>
        /// <param name="scale">The amount of scaling.</param>
        /// <returns>Scaled quaternion.</returns>
        public static Quaternion Multiply(Quaternion c1, float scale)
        {
            Quaternion q;
            q.X = c1.X * scale;
            q.Y = c1.Y * scale;
            q.Z = c1.Z * scale;
            q.W = c1.W * scale;
            return q;
        }

        /// <summary>
        /// Scales the values of a quaternion.
        /// </summary>
        /// <param name="c1">An input quaternion to scale.</param>
        /// <param name="iscale">The amount of scaling.</param>
        /// <returns>Scaled quaternion.</returns>
        public static Quaternion Divide(Quaternion c1, float iscale)
        {
            Quaternion q;
            q.X = c1.X / iscale;
            q.Y = c1.Y / iscale;
            q.Z = c1.Z / iscale;
            q.W = c1.W / iscale;
            return q;
        }

        /// <summary>
        /// Divides a quaternion by another quaternion.
        /// </summary>
        /// <param name="c1">Quaternion to divide.</param>
        /// <param name="c2">Quaternion to divide by.</param>
        /// <returns>The quotient of the quaternions.</returns>
        [Obsolete("Funkce vyzaduje overeni")]
        public static Quaternion Divide(Quaternion c1, Quaternion c2)
        {
            // Same computation as the operator / above; the two must be kept identical.
            float c2length = c2.W * c2.W + c2.Z * c2.Z + c2.X * c2.X + c2.Y * c2.Y;
            c2length = 1.0f / c2length;
            Quaternion q;
            q.W = (c2.W * c1.W + c2.Z * c1.Z + c2.X * c1.X + c2.Y * c1.Y) * c2length;
            q.Z = (c2.W * c1.Z - c2.Z * c1.W - c2.X * c1.Y + c2.Y * c1.X) * c2length;
            q.X = (c2.W * c1.X + c2.Z * c1.Y - c2.X * c1.W - c2.Y * c1.Z) * c2length;
            q.Y = (c2.W * c1.Y - c2.Z * c1.X + c2.X * c1.Z - c2.Y * c1.W) * c2length;
            return q;
        }

        /// <summary>
        /// Calculates the dot product of two quaternions.
        /// </summary>
        /// <param name="lhs">Source quaternion.</param>
        /// <param name="rhs">Source quaternion.</param>
        /// <returns>Dot product of two quaternions.</returns>
        public static float Dot(Quaternion lhs, Quaternion rhs)
        {
            return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z + lhs.W * rhs.W;
        }

        /// <summary>
        /// Interpolates linear a new quaterion between
        /// two quaternions.
        /// </summary>
        /// <param name="q1">A quaternion that will provide an interpolation 
        /// from.</param>
        /// <param name="q2">A quaterion that will provide an interpolation
        /// to.</param>
        /// <param name="amount">Weight of interpolation
        /// between two given quaternions.</param>
        /// <returns>Interpolated by normalized quaternion.</returns>
        public static Quaternion Lerp(Quaternion q1, Quaternion q2, float amount)
        {
            Quaternion quaternion;
            // The first weight is 1-amount. The second is amount, with its sign flipped when the
            // inputs lie in opposite hemispheres.
            float weight1 = 1.0f - amount;
            // The dot product decides the hemisphere. q and -q describe the same rotation, so
            // blending toward -q2 when the dot is negative takes the shorter path.
            float dot = q1.X * q2.X + q1.Y * q2.Y + q1.Z * q2.Z + q1.W * q2.W;
            if (dot < 0.0f)
                amount = -amount;
            quaternion.X = weight1 * q1.X + amount * q2.X;
            quaternion.Y = weight1 * q1.Y + amount * q2.Y;
            quaternion.Z = weight1 * q1.Z + amount * q2.Z;
            quaternion.W = weight1 * q1.W + amount * q2.W;

            // Renormalises the blend. It divides by zero only if the weighted sum cancels exactly,
            // for example amount 0.5 between q and -q before the sign flip.
            float f = 1.0f / quaternion.Length();
            quaternion.X *= f;
            quaternion.Y *= f;
            quaternion.Z *= f;
            quaternion.W *= f;
            return quaternion;
        }

        /// <summary>
        /// Interpolates spherically a new quaterion between
        /// two quaternions.
        /// </summary>
        /// <param name="q1">A quaternion that will provide an interpolation 
        /// from.</param>
        /// <param name="q2">A quaterion that will provide an interpolation
        /// to.</param>
        /// <param name="amount">Weight of interpolation
        /// between two given quaternions.</param>
        /// <returns>Interpolated quaternion.</returns>
        public static Quaternion Slerp(Quaternion q1, Quaternion q2, float amount)
        {
            Quaternion quaternion;
            float weight2;
            float weight1;
            // The cosine of the angle between the inputs. A negative value is flipped, and flip
            // remembers to negate q2's weight later, so that the shorter arc is taken.
            float cos = q1.X * q2.X + q1.Y * q2.Y + q1.Z * q2.Z + q1.W * q2.W;
            bool flip = false;
            if (cos < 0.0f)
            {
                flip = true;
                cos = -cos;
            }
            // Near-parallel inputs make sin(angle) approach zero. Plain linear weights avoid
            // dividing by it, and at this angle the difference is negligible.
            if (cos > 0.999999f)
            {
                weight1 = 1.0f - amount;
                weight2 = amount;
            }
            else
            {
                // cos is in [0, 0.999999] here, so Acos is defined and angle lies in about (0.0014,
                // π/2]. The sine below is therefore strictly positive.
                float angle = (float)Math.Acos(cos);
                float invSin = 1.0f / (float)Math.Sin(angle);
                // The weights are sin((1-t)θ)/sinθ and sin(tθ)/sinθ. For θ=π/2 and t=0.5 each
                // weight is sin(π/4), about 0.707.
                weight1 = (float)Math.Sin((1.0f - amount) * angle) * invSin;
                weight2 = (float)Math.Sin(amount * angle) * invSin;
            }
            if (flip)
            {
                weight2 = -weight2;
            }
            // The result is not renormalised. For unit inputs the spherical weights already keep
            // the length near one, but the linear fallback branch may drift slightly.
            quaternion.X = weight1 * q1.X + weight2 * q2.X;
            quaternion.Y = weight1 * q1.Y + weight2 * q2.Y;
            quaternion.Z = weight1 * q1.Z + weight2 * q2.Z;
            quaternion.W = weight1 * q1.W + weight2 * q2.W;
            return quaternion;
        }

        /// <summary>
        /// Transformates a 3-component vector by the
        /// quaternion.
        /// </summary>
        /// <param name="vector">Required vector to transform.</param>
        /// <param name="quat">Transforamtion by quaternion.</param>
        /// <returns>Transformed vector.</returns>
        public static Float3 Transform(Float3 vector, Quaternion quat)
        {
            // The doubled components feed the standard rotation-matrix terms. Each off-diagonal
            // entry is 2xy ± 2wz and so on.
            float x2 = quat.X * 2.0f;
            float y2 = quat.Y * 2.0f;
            float z2 = quat.Z * 2.0f;
            float xy2 = quat.X * y2;
            float xz2 = quat.X * z2;
            float yz2 = quat.Y * z2;
            float wx2 = quat.W * x2;
            float wy2 = quat.W * y2;
            float wz2 = quat.W * z2;

            float cpX = quat.X * quat.X;
            float cpY = quat.Y * quat.Y;
            float cpZ = quat.Z * quat.Z;
            float cpW = quat.W * quat.W;

            // Dividing by the squared norm lets a non-unit quaternion still rotate without
            // scaling. The identity (0,0,0,1) gives D = 1 and returns the vector unchanged; a zero
            // quaternion gives infinity and NaN.
            float D = 1.0f / (cpX + cpY + cpZ + cpW);

            Float3 tm;
            // Row one of the rotation matrix applied to the vector. The diagonal term w²+x²-y²-z²
            // reduces to 1-2(y²+z²) only for unit quaternions, which is why D is applied.
            tm.X = ((cpW + cpX - cpY - cpZ) * vector.X + 
                (xy2 - wz2) * vector.Y + 
                (xz2 + wy2) * vector.Z)*D;
            
            tm.Y = ((xy2 + wz2) * vector.X +
                (cpW - cpX + cpY - cpZ) * vector.Y +
                (yz2 - wx2) * vector.Z)*D;
            
            tm.Z = ((xz2 - wy2) * vector.X +
                (yz2 + wx2) * vector.Y +
                (cpW - cpX - cpY + cpZ) * vector.Z)*D;
            
            return tm;
        }

        /// <summary>
        /// Calculates the lenght of a quaternion.
        /// By theory of quarternions, to calculate
        /// a lenght of vector, this function returns
        /// square root of sum between vector power
        /// and quaternion power
        /// </summary>
        /// <returns>Lenght of quaternion.</returns>
        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }

        /// <summary>
        /// Calculates the size of quaternion.
        /// It is quatere size-calc funtions,
        /// with more optimized output, cause
        /// it doesn't contain squart operation
        /// to return actual lenght of quaterion.
        /// </summary>
        /// <returns>Quaterion size.</returns>
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z + W * W;
        }

        /// <summary>
        /// Trasnforms quaterion to ideal unit.
        /// </summary>
        /// <returns>Normalized qauternion.</returns>
        public Quaternion Normalize()
        {
            float f = 1.0f / (float)Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
            Quaternion q;
            q.X = X * f;
            q.Y = Y * f;
            q.Z = Z * f;
            q.W = W * f;
            return q;
        }

        /// <summary>
        /// Negates all components of the quaternion.
        /// </summary>
        /// <returns>Quaterion that contain
        /// opposite values.</returns>
        public Quaternion Negate()
        {
            Quaternion q;
            q.X = -X;
            q.Y = -Y;
            q.Z = -Z;
            q.W = -W;
            return q;
        }

        /// <summary>
        /// Conujgates the quaternion by negation its
        /// axises and keeping angular value.
        /// </summary>
        /// <returns>Conjugated quaternion.</returns>
        public Quaternion Conjugate()
        {
            Quaternion q;
            q.Z = -Z;
            q.X = -X;
            q.Y = -Y;
            q.W = W;
            return q;
        }

        /// <summary>
        /// Calculates the inverse of quaternion as its conjugate
        /// divided by the squared length of quaternion.
        /// </summary>
        /// <returns>Inversed quaterion</returns>
        public Quaternion Inverse()
        {
            float f = 1.0f / (W * W + X * X + Y * Y + Z * Z);
            Quaternion q;
            q.X = -X * f;
            q.Y = -Y * f;
            q.Z = -Z * f;
            q.W = W * f;
            return q;
        }

        /// <summary>
        /// Adds quaternions.
        /// </summary>
        /// <param name="c2">Quaternion to add.</param>
        /// <returns>Sum of the quaterions.</returns>
        public Quaternion Add(Quaternion c2)
        {
            Quaternion q;
            q.Z = Z + c2.Z;
            q.X = X + c2.X;
            q.Y = Y + c2.Y;
            q.W = W + c2.W;
            return q;
        }

        /// <summary>
        /// Substracts quaternions.
        /// </summary>
        /// <param name="c2">Quaternion to subtract.</param>
        /// <returns>Subtraction-based result.</returns>
        public Quaternion Sub(Quaternion c2)
        {
            Quaternion q;
            q.Z = Z - c2.Z;
            q.X = X - c2.X;
            q.Y = Y - c2.Y;
            q.W = W - c2.W;
            return q;
        }

        /// <summary>
        /// Calculates the product with another quaternion.
        /// </summary>
        /// <param name="c2">Quaternion to multiply by.</param>
        /// <returns>The product of two quaternions.</returns>
        public Quaternion Mul(Quaternion c2)
        {
            Quaternion res;
            float left_rw = X * c2.X;
            float left_rx = X * c2.Y;
            float left_ry = X * c2.Z;
            float left_rz = X * c2.W;

            float left_zw = Y * c2.X;
            float left_zx = Y * c2.Y;
            float left_zy = Y * c2.Z;
            float left_zz = Y * c2.W;

            float left_yw = Z * c2.X;
            float left_yx = Z * c2.Y;
            float left_yy = Z * c2.Z;
            float left_yz = Z * c2.W;

            float left_xw = W * c2.X;
            float left_xx = W * c2.Y;
            float left_xy = W * c2.Z;
            float left_xz = W * c2.W;

            res.X = left_xw + left_rz - left_zy + left_yx;
            res.Y = left_xx + left_ry + left_zz - left_yw;
            res.Z = left_xy - left_rx + left_zw + left_yz;
            res.W = left_xz - left_rw - left_zx - left_yy;

            return res;
        }

        /// <summary>
        /// Scales the values of a quaternion.
        /// </summary>
        /// <param name="scale">The amount of scaling.</param>
        /// <returns>Scaled quaternion.</returns>
        public Quaternion Mul(float scale)
        {
            Quaternion q;
            q.X = X * scale;
            q.Y = Y * scale;
            q.Z = Z * scale;
            q.W = W * scale;
            return q;
        }

        /// <summary>
        /// Calculates the dot product of two quaternions.
        /// </summary>
        /// <param name="right">Source quaternion.</param>
        /// <returns>Dot product of two quaternions.</returns>
        public float Dot(Quaternion right)
        {
            return X * right.X + Y * right.Y + Z * right.Z + W * right.W;
        }

        /// <summary>
        /// Extracts euler rotation to x-axis, y-axis,
        /// z-axis rotation components.
        /// </summary>
        /// <param name="yaw">Z-axis component.</param>
        /// <param name="pitch">X-axis component.</param>
        /// <param name="roll">Y-axis component.</param>
        public void ExtractEuler(out float yaw, out float pitch, out float roll)
        {
            // Atan2 keeps the full range of -π to π. The "1 - 2(...)" form assumes a unit
            // quaternion; with other lengths the angles are skewed.
            yaw = (float)Math.Atan2(2.0f * (W * Z + X * Y), 1.0f - 2.0f * (Z * Z + X * X));
            // Asin requires its argument to be in [-1, 1]. Rounding on a non-normalised or
            // gimbal-locked quaternion can push it slightly outside, and then Asin returns NaN.
            pitch = (float)Math.Asin(2.0f * (W * X - Y * Z));
            roll = (float)Math.Atan2(2.0f * (W * Y + Z * X), 1.0f - 2.0f * (X * X + Y * Y));
        }

        /// <summary>
        /// Creates a quaternion from rotation components.
        /// </summary>
        /// <param name="yaw">Z-axis component.</param>
        /// <param name="pitch">X-axis component.</param>
        /// <param name="roll">Y-axis component.</param>
        /// <returns>Quaternion of the rotation.</returns>
        public static Quaternion FromEuler(float yaw, float pitch, float roll)
        {
            // The angles are halved because each axis rotation contributes sin and cos of half its
            // angle, as in FromRotationAxis.
            roll /= 2.0f;
            pitch /= 2.0f;
            yaw /= 2.0f;

            float c3 = (float)Math.Cos(roll);
            float s3 = (float)Math.Sin(roll);
            float c2 = (float)Math.Cos(pitch);
            float s2 = (float)Math.Sin(pitch);
            float c1 = (float)Math.Cos(yaw);
            float s1 = (float)Math.Sin(yaw);

            Quaternion q;
            // The products of half-angle sines and cosines compose the three axis rotations.
            // Reordering these terms changes the rotation order, so they must stay in step with
            // ExtractEuler.
            q.X = s1 * s3 * c2 + c1 * c3 * s2;
            q.Y = c1 * s3 * c2 - s1 * c3 * s2;
            q.Z = s1 * c3 * c2 - c1 * s3 * s2;
            q.W = s1 * s3 * s2 + c1 * c3 * c2;
            return q;
        }

        /// <summary>
        /// A string with parts of quaternion.
        /// </summary>
        /// <returns>String with quaternion parts.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            sb.Append(X);
            sb.Append(" i + ");
            sb.Append(Y);
            sb.Append(" j + ");
            sb.Append(Z);
            sb.Append(" k + ");
            sb.Append(W);
            sb.Append(" ], Length=");
            // The printed "Length" is the squared length, without a square root, so (0,0,0,2)
            // shows 4.
            sb.Append(X * X + Y*Y + Z*Z + W*W);
            return sb.ToString();
        }

        ///<summary>Returns the hashcode for this instance.</summary>
        ///<returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The component hashes are added, so permuted components such as (1,2,0,0) and
            // (2,1,0,0) collide.
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }

        ///<summary>Determines whether the specified Object is equal to the Quaternion.</summary>
        ///<param name="obj">The Object to compare with the current Quaternion.</param>
        ///<returns>true if the specified Object is equal to the current Quaternion; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            else if (obj is Quaternion) return this.Equals((Quaternion)obj);
            else return false;
        }

        /// <summary>Determines whether the specified Quaternion is equal to the current Quaternion.</summary>
        /// <param name="other">The Quaternion to compare with the current Quaternion.</param>
        /// <returns>true if the specified Quaternion is equal to the current Quaternion;
        /// otherwise, false.</returns>
        public bool Equals(Quaternion other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        ///<summary>Determines whether the specified Quaternion instances are considered equal.</summary>
        ///<param name="value1">The first Quaternion to compare.</param>
        ///<param name="value2">The second Quaternion to compare.</param>
        ///<returns>true if the value1 and value2 are equal; false otherwise.</returns>
        public static bool Equals(Quaternion value1, Quaternion value2)
        {
            // Exact component-wise comparison, so 0 and -0 count as equal. The operators == and !=
            // route through this method.
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z && value1.W == value2.W;
        }

    }
}
