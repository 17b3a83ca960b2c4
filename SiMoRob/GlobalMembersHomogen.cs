using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob
{
    /// <summary>
    /// Homogeneous transforms (4x4) and their inverse angle sets, as RobotDH and Robot use them.
    /// Angles are in radians.
    /// </summary>
    public static class GlobalMembersHomogen
    {
        public static DenseMatrix trans(DenseVector a)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[0, 3] = a[0];
            T[1, 3] = a[1];
            T[2, 3] = a[2];
            return T;
        }

        public static DenseMatrix rotx(double alpha)
        {
            return rot(1, 2, alpha);
        }

        // About y, z turns towards x (not x towards z), which keeps the right-hand rule.
        public static DenseMatrix roty(double beta)
        {
            return rot(2, 0, beta);
        }

        public static DenseMatrix rotz(double gamma)
        {
            return rot(0, 1, gamma);
        }

        /// <summary>
        /// Rotation in the plane of axes i and j, turning i towards j.
        /// </summary>
        private static DenseMatrix rot(int i, int j, double angle)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[i, i] = Math.Cos(angle);
            T[j, j] = T[i, i];
            T[j, i] = Math.Sin(angle);
            T[i, j] = -T[j, i];
            return T;
        }

        /// <summary>
        /// Roll, pitch and yaw [x, y, z] of R = rotz(yaw)·roty(pitch)·rotx(roll), the product
        /// Robot.InverseKinematics builds. At pitch ±π/2 only roll ∓ yaw is defined; yaw is then 0.
        /// </summary>
        public static DenseVector irpy(DenseMatrix T)
        {
            DenseVector rpy = new DenseVector(3);
            double cp = Math.Sqrt(T[0, 0] * T[0, 0] + T[1, 0] * T[1, 0]);
            rpy[1] = Math.Atan2(-T[2, 0], cp);
            if (cp < 1e-12)
            {
                rpy[0] = Math.Atan2(-T[2, 0] * T[0, 1], T[1, 1]);
            }
            else
            {
                rpy[0] = Math.Atan2(T[2, 1], T[2, 2]);
                rpy[2] = Math.Atan2(T[1, 0], T[0, 0]);
            }
            return rpy;
        }

        /// <summary>
        /// Euler angles [phi, theta, psi] of R = rotz(phi)·rotx(theta)·rotz(psi), theta in [0, π].
        /// Only the rotation part of R is read. At theta 0 or π only one z angle is defined; phi is
        /// then 0.
        /// </summary>
        public static DenseVector ieulzxz(DenseMatrix R)
        {
            DenseVector a = new DenseVector(3);
            double st = Math.Sqrt(R[0, 2] * R[0, 2] + R[1, 2] * R[1, 2]);
            a[1] = Math.Atan2(st, R[2, 2]);
            if (st < 1e-12)
            {
                a[2] = Math.Atan2(R[2, 2] * R[1, 0], R[0, 0]);
            }
            else
            {
                a[0] = Math.Atan2(R[0, 2], -R[1, 2]);
                a[2] = Math.Atan2(R[2, 0], R[2, 1]);
            }
            return a;
        }
    }
}
