using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob
{
    /// <summary>
    /// Closed-form inverse kinematics RobotDH can pick for a DH table (robotType_inv_kin).
    /// DEFAULT is an unclassified chain.
    /// </summary>
    public enum EnumRobotType
    {
        DEFAULT,
        PUMA,
        KUKA,
        STAUBLI,
        BuS_SCARA
    }

    /// <summary>
    /// One link of the chain: its standard DH row (a, alpha, d, theta), joint and motor data.
    /// Row layout of the link matrix L: joint type (0 revolute, otherwise prismatic), theta, d,
    /// a, alpha, joint offset, mass, centre of mass x y z, inertia about the centre of mass Ixx
    /// Ixy Ixz Iyy Iyz Izz, immobile (nonzero). Row layout of the motor matrix E: rotor inertia
    /// Im, gear ratio Gr, viscous friction B, Coulomb friction Cf. The centre of mass and the
    /// inertia are given in the link's own frame.
    /// </summary>
    public class Link
    {
        public int joint_type;
        public double theta, d, a, alpha, joint_offset;
        public bool immobile;
        public double m;
        public DenseVector r;
        public DenseMatrix I;
        public double Im, Gr, B, Cf;
        // Rotation of this link's frame and position of its origin, both in the previous frame.
        public DenseMatrix R;
        public DenseVector p;

        public Link(DenseMatrix L, DenseMatrix E, int row)
        {
            joint_type = (int)L[row, 0];
            theta = L[row, 1];
            d = L[row, 2];
            a = L[row, 3];
            alpha = L[row, 4];
            joint_offset = L[row, 5];
            m = L[row, 6];
            r = DenseVector.OfArray(new[] { L[row, 7], L[row, 8], L[row, 9] });
            I = DenseMatrix.OfArray(new[,]
            {
                { L[row, 10], L[row, 11], L[row, 12] },
                { L[row, 11], L[row, 13], L[row, 14] },
                { L[row, 12], L[row, 14], L[row, 15] }
            });
            immobile = L[row, 16] != 0;
            Im = E[row, 0];
            Gr = E[row, 1];
            B = E[row, 2];
            Cf = E[row, 3];
            transform();
        }




        /// <summary>
        /// Joint value: theta (revolute) or d (prismatic) less the joint offset.
        /// </summary>
        public double get_q()
        {
            return (joint_type == 0 ? theta : d) - joint_offset;
        }

        public void set_q(double q)
        {
            if (joint_type == 0)
            {
                theta = q + joint_offset;
            }
            else
            {
                d = q + joint_offset;
            }
            transform();
        }

        // R = Rz(theta)·Rx(alpha); p = Rz(theta)·[a 0 d].
        private void transform()
        {
            double ct = Math.Cos(theta), st = Math.Sin(theta);
            double ca = Math.Cos(alpha), sa = Math.Sin(alpha);
            R = DenseMatrix.OfArray(new[,]
            {
                { ct, -st * ca, st * sa },
                { st, ct * ca, -ct * sa },
                { 0, sa, ca }
            });
            p = DenseVector.OfArray(new[] { a * ct, a * st, d });
        }
    }

    /// <summary>
    /// The generic serial chain under RobotDH: links from the DH and motor matrices, the joint
    /// state, forward kinematics, the numeric inverse kinematics RobotDH falls back on, and the
    /// state arrays of the Newton-Euler recursion in Robot. The derivatives (jacobian,
    /// jacobian_dot, dTdqi) and the closed-form solvers are RobotDH's.
    /// </summary>
    public abstract class Robot_basic : SerialRobot.SerialRobot
    {
        public Link[] links;
        protected int dof;
        protected EnumRobotType robotType;

        // Joint rates and accelerations; jacobian_dot() reads qp.
        public DenseVector qp;
        public DenseVector qpp;

        // Index 0 is the base, i the frame of link i. R[0] and p[0] stay the base frame
        // (identity, origin). The jacobians fill R[i] and p[i] with world-frame values; set_q
        // writes p[i] as the Newton-Euler recursion reads it: the origin of frame i seen from
        // frame i-1, in frame i's axes. The recursion assigns q before it reads p, so it never
        // sees the jacobians' values.
        public DenseMatrix[] R;
        public DenseVector[] p, pp, w, wp, vp, a, f, n, F, N;
        public DenseVector z0 = DenseVector.OfArray(new[] { 0.0, 0.0, 1.0 });
        // Newton-Euler starts from vp0 = a0 - g: the base accelerates upwards at g [m/s2].
        public DenseVector gravity = DenseVector.OfArray(new[] { 0.0, 0.0, 9.81 });

        private DenseVector q_;

        /// <summary>
        /// initrobot holds one row per link and initmotor one row per joint (see Link). RobotDH
        /// asks for standard DH rows with the inertia about the centre of mass
        /// (dh_parameter true, min_inertial_para false), the only layout read here.
        /// </summary>
        public Robot_basic(DenseMatrix initrobot, DenseMatrix initmotor, bool dh_parameter, bool min_inertial_para)
        {
            dof = initrobot.RowCount;
            links = new Link[dof];
            R = new DenseMatrix[dof + 1];
            for (int i = 0; i <= dof; i++)
            {
                R[i] = DenseMatrix.CreateIdentity(3);
            }
            p = vectors();
            pp = vectors();
            w = vectors();
            wp = vectors();
            vp = vectors();
            a = vectors();
            f = vectors();
            n = vectors();
            F = vectors();
            N = vectors();
            q_ = new DenseVector(dof);
            for (int i = 0; i < dof; i++)
            {
                links[i] = new Link(initrobot, initmotor, i);
                q_[i] = links[i].get_q();
            }
            // The table's theta and d are the starting pose.
            set_q(q_);
            qp = new DenseVector(dof);
            qpp = new DenseVector(dof);
        }

        // One zero 3-vector per frame, base included.
        private DenseVector[] vectors()
        {
            DenseVector[] v = new DenseVector[dof + 1];
            for (int i = 0; i <= dof; i++)
            {
                v[i] = new DenseVector(3);
            }
            return v;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// A copy of the joint positions. (Robot's property q stands on get_q and set_q; a
        /// property in this class could not, as its accessors would take these names.)
        /// </summary>
        public DenseVector get_q()
        {
            return DenseVector.OfVector(q_);
        }

        /// <summary>
        /// Moves the links to the joint positions q (its first dof entries, copied).
        /// </summary>
        public void set_q(DenseVector q)
        {
            for (int i = 1; i <= dof; i++)
            {
                set_q(q[i - 1], i);
            }
        }

        /// <summary>
        /// Sets joint i (1-based). An immobile link keeps its table pose.
        /// </summary>
        public void set_q(double q, int i)
        {
            q_[i - 1] = q;
            if (!links[i - 1].immobile)
            {
                links[i - 1].set_q(q);
            }
            p[i] = link_origin(i);
        }

        // Origin of frame i seen from frame i-1, in frame i's axes: [a, d sin(alpha), d cos(alpha)].
        protected DenseVector link_origin(int i)
        {
            return (DenseVector)links[i - 1].R.TransposeThisAndMultiply(links[i - 1].p);
        }

        /// <summary>
        /// Pose of the last frame in the base frame (4x4).
        /// </summary>
        public DenseMatrix kine()
        {
            DenseMatrix Rt = DenseMatrix.CreateIdentity(3);
            DenseVector pt = new DenseVector(3);
            for (int i = 0; i < dof; i++)
            {
                pt = pt + Rt * links[i].p;
                Rt = Rt * links[i].R;
            }
            DenseMatrix T = GlobalMembersHomogen.trans(pt);
            T.SetSubMatrix(0, 0, Rt);
            return T;
        }

        public abstract DenseMatrix jacobian();
        public abstract DenseMatrix jacobian(int @ref);
        public abstract DenseMatrix jacobian(int endlink, int @ref);
        public abstract DenseMatrix jacobian_dot(int @ref, DenseVector qp);

        public DenseMatrix jacobian_dot()
        {
            return jacobian_dot(0, qp);
        }

        public abstract void dTdqi(ref DenseMatrix dRot, ref DenseVector dp, int i);
        public abstract DenseMatrix dTdqi(int i);

        public abstract void robotType_inv_kin();
        public abstract DenseVector inv_kin_PUMA(DenseMatrix Tobj, ref bool converge);
        public abstract DenseVector inv_kin_KUKA(DenseMatrix Tobj, ref bool converge);
        public abstract DenseVector inv_kin_BuS_Scara(DenseMatrix Tobj, ref bool converge);

        /// <summary>
        /// Numeric inverse kinematics: damped Newton steps from the current joints towards the
        /// last frame's pose Tobj, moving the mobile joints 1..endlink. The columns come from
        /// dTdqi. Returns the joints and converge = true, or the starting joints and false when it
        /// does not converge. The robot is left as it was. mj is the closed forms' solution index;
        /// this solver has one solution.
        /// </summary>
        public DenseVector inv_kin(DenseMatrix Tobj, int mj, int endlink, ref bool converge)
        {
            const int ITMAX = 200;
            const double TOL = 1e-10;
            // Keeps the steps bounded near a singular pose.
            const double DAMP = 1e-12;

            DenseVector q_orig = get_q();
            DenseVector qs = get_q();
            int nmobile = get_available_dof(endlink);
            DenseMatrix Rd = (DenseMatrix)Tobj.SubMatrix(0, 3, 0, 3);
            DenseMatrix dRot = new DenseMatrix(3, 3);
            DenseVector dp = new DenseVector(3);

            converge = false;
            for (int iter = 0; iter < ITMAX; iter++)
            {
                DenseMatrix T = kine();
                DenseMatrix Rt = (DenseMatrix)T.SubMatrix(0, 3, 0, 3);
                DenseVector e = new DenseVector(6);
                for (int k = 0; k < 3; k++)
                {
                    e[k] = Tobj[k, 3] - T[k, 3];
                }
                // Orientation error: sin(angle) times the axis that turns Rt into Rd.
                e.SetSubVector(3, 3, vee((DenseMatrix)(Rd * Rt.Transpose() - Rt * Rd.Transpose())) * 0.5);
                if (e.L2Norm() < TOL)
                {
                    converge = true;
                    break;
                }

                DenseMatrix J = new DenseMatrix(6, nmobile);
                int col = 0;
                for (int i = 1; i <= endlink; i++)
                {
                    if (links[i - 1].immobile)
                    {
                        continue;
                    }
                    dTdqi(ref dRot, ref dp, i);
                    // dRot = S(axis)·Rt for a revolute joint, 0 for a prismatic one.
                    DenseVector axis = vee((DenseMatrix)(dRot * Rt.Transpose()));
                    for (int k = 0; k < 3; k++)
                    {
                        J[k, col] = dp[k];
                        J[k + 3, col] = axis[k];
                    }
                    col++;
                }
                DenseMatrix JT = (DenseMatrix)J.Transpose();
                DenseVector dq = (DenseVector)(JT * J + DenseMatrix.CreateIdentity(nmobile) * DAMP).Solve(JT * e);
                col = 0;
                for (int i = 1; i <= endlink; i++)
                {
                    if (!links[i - 1].immobile)
                    {
                        qs[i - 1] += dq[col++];
                    }
                }
                set_q(qs);
            }

            DenseVector result = converge ? get_q() : q_orig;
            set_q(q_orig);
            return result;
        }

        // Axis vector of the skew-symmetric part of S: [S21, S02, S10].
        private static DenseVector vee(DenseMatrix S)
        {
            return DenseVector.OfArray(new[] { S[2, 1], S[0, 2], S[1, 0] });
        }

        public int get_available_dof()
        {
            return get_available_dof(dof);
        }

        /// <summary>
        /// Number of mobile joints among links 1..endlink.
        /// </summary>
        public int get_available_dof(int endlink)
        {
            int count = 0;
            for (int i = 0; i < endlink; i++)
            {
                if (!links[i].immobile)
                {
                    count++;
                }
            }
            return count;
        }

        public void error(string msg)
        {
            throw new ArgumentException(msg);
        }
    }
}
