/*
 * Adds closed-form inverse kinematics and derivative tools to a robot described by
 * Denavit-Hartenberg link parameters. inv_kin picks a solver by robotType, which robotType_inv_kin
 * sets at construction from the link table: a PUMA-style wrist-centre solution, a KUKA/STAUBLI one
 * that takes the wrist angles from ZXZ Euler angles, or a SCARA one. Any NaN in the answer sends
 * the target on to Robot_basic's own inv_kin. The solvers read the current joints with get_q: the
 * PUMA and SCARA ones use them to pick the branch nearest the present pose, and the KUKA one
 * writes joints with set_q for a forward pass and then puts them back. jacobian and jacobian_dot
 * refill the shared frame arrays R, p, w and pp from the links before building their columns, so
 * those arrays hold whatever the last of them computed. dTdqi differentiates the end pose by one
 * joint, and kinetic_energy gives each link's energy at given joint rates.
 */
using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SiMoRob
{
    /// <summary>
    /// Works on Robot_basic's links, dof, z0 and the frame arrays R, p, w, pp; robotType is set in
    /// the constructor and decides which solver inv_kin runs.
    /// </summary>
    public class RobotDH: Robot_basic
    {
        /// <summary>
        /// Solves for the whole chain (endlink = dof) and drops the convergence flag; a NaN result
        /// still falls back to the base solver.
        /// </summary>
        public DenseVector inv_kin(DenseMatrix Tobj, int mj)
        {
            bool converge = false;
            return inv_kin(Tobj, mj, dof, ref converge);
        }

        /// <summary>
        /// Math.Sqrt, Asin and Acos return NaN for out-of-range arguments rather than throwing, so
        /// an unreachable target usually shows up as NaN entries with converge still true. Any NaN
        /// among the first dof entries hands the same Tobj, mj and endlink to Robot_basic's
        /// inv_kin, and converge is passed on to that call; mj and endlink are used only on that
        /// path.
        /// </summary>
        public DenseVector inv_kin(DenseMatrix Tobj, int mj, int endlink, ref bool converge)
        {
            DenseVector inv_q = new DenseVector(6);

            switch (robotType)
            {
                case EnumRobotType.PUMA:
                {
                    // A copy, since inv_kin_PUMA shifts its target to the wrist centre and the
                    // fallback needs the flange pose.
                    inv_q = inv_kin_PUMA((DenseMatrix)Tobj.Clone(), ref converge);
                    for (int ii = 0; ii < dof; ii++)
                    {
                        if (double.IsNaN(inv_q[ii]))
                        {
                            return base.inv_kin(Tobj, mj, endlink, ref converge);
                        }
                    }
                    return inv_q;
                }

                case EnumRobotType.KUKA:
                case EnumRobotType.STAUBLI:
                {
                    // Tobj goes in uncloned because inv_kin_KUKA copies the position into a new
                    // vector and the rotation out through SubMatrix before changing anything.
                    inv_q = inv_kin_KUKA(Tobj, ref converge);
                    for (int ii = 0; ii < dof; ii++)
                    {
                        if (double.IsNaN(inv_q[ii]))
                        {
                            return base.inv_kin(Tobj, mj, endlink, ref converge);
                        }
                    }
                    return inv_q;
                }

                case EnumRobotType.BuS_SCARA:
                {
                    inv_q = inv_kin_BuS_Scara(Tobj, ref converge);
                    for (int ii = 0; ii < dof; ii++)
                    {
                        if (double.IsNaN(inv_q[ii]))
                        {
                            return base.inv_kin(Tobj, mj, endlink, ref converge);
                        }
                    }
                    return inv_q;
                }

                // Robot types with no case of their own use the KUKA/STAUBLI solver.
                default:
                {
                    inv_q = inv_kin_KUKA(Tobj, ref converge);
                    for (int ii = 0; ii < dof; ii++)
                    {
                        if (double.IsNaN(inv_q[ii]))
                        {
                            return base.inv_kin(Tobj, mj, endlink, ref converge);
                        }
                    }
                    return inv_q;
                }
            }
        }

        /// <summary>
        /// Solves joints 1-3 from the wrist centre, then joints 4-6 from the target rotation. Where
        /// two branches exist (joint 1 left/right, joint 3 up/down, joint 4 flipped), it keeps the
        /// one whose angle is nearer around the circle to the current joint value from get_q, so
        /// the answer tracks the present pose. It returns q_orig with converge false only when an
        /// exception is thrown.
        /// </summary>
        public override DenseVector inv_kin_PUMA(DenseMatrix Tobj, ref bool converge)
        {
            DenseVector inv_q = new DenseVector(6);
            DenseVector q_orig = get_q();

            try
            {
                // q[0] is scratch for the first candidate of each pair; q[1]..q[6] end up holding
                // joints 1-6 before the sign changes at the end.
                double[] q = new double[7];
                double TMPS1, TMPS2;
                double TMP1 = 0;
                double TMP2 = 0;

                double sinOffset;
                double z_d3;
                double x_pow, y_pow;
                double A_temp;

                // Moves the target point back along the tool z axis by d6 to the wrist centre,
                // writing into Tobj itself. Example: rotation identity, p = (0,0,1), d6 = 0.1
                // gives (0,0,0.9).
                if (links[5].d != 0) //d6!=0
                {
                    DenseVector tt = new DenseVector(3);
                    tt[0] = 0;
                    tt[1] = 0;
                    tt[2] = links[5].d;
                    tt = (DenseMatrix)Tobj.SubMatrix(0, 3, 0, 3)*tt;                            //pc=p0e-d6*R0e[2]-d6*R[1]

                    for (int i = 0; i < 3; i++)
                    {
                        Tobj[i, 3] -= tt[i];
                    }
                }
                x_pow = Tobj[1, 3] * Tobj[1, 3] + Tobj[0, 3] * Tobj[0, 3];
                TMP2 = Math.Sqrt(x_pow);
                // sinOffset is the sine of the angle the lateral offset d2+d3 makes, seen from the
                // wrist centre's distance r in the xy plane. If r < |d2+d3|, y_pow is negative and
                // both candidates are NaN; r = 0 gives an infinite or NaN ratio, not an exception.
                sinOffset = (links[1].d + links[2].d) / (TMP2); //sinOffset= (d2+d3)/sqrt(px*px+py*py)
                y_pow = 1 - sinOffset * sinOffset;
                q[0] = Math.Atan2(Tobj[1, 3], Tobj[0, 3]) + Math.Atan2(sinOffset, Math.Sqrt(y_pow));  //Point-up solution
                q[1] = Math.Atan2(Tobj[1, 3], Tobj[0, 3]) + Math.Atan2(sinOffset, -Math.Sqrt(y_pow));  //Point-down solution

                // Distance from the current joint 1 to each candidate, folded into [0, π] by
                // replacing d > π with 2π − d. Example: current 3.0, candidate −3.0: |d| = 6.0, so
                // the distance is 2π − 6.0 ≈ 0.28. The nearer candidate ends in q[1], and a tie
                // keeps the second one.
                TMPS1 = Math.Abs(q_orig[0] - q[0]);
                if (TMPS1 > 3.14159265358979)
                {
                    TMPS1 = 6.28318530717958 - TMPS1;
                }

                TMPS2 = Math.Abs(q_orig[0] - q[1]);
                if (TMPS2 > 3.14159265358979)
                {
                    TMPS2 = 6.28318530717958 - TMPS2;
                }

                if (TMPS1 < TMPS2)
                {
                    q[1] = q[0];
                }

                // The squared shoulder-to-wrist distance, less the constant terms and divided by
                // 2·links[1].a, must equal links[2].a·cos θ3 + d4·sin θ3, i.e. TMP2·cos(θ3 −
                // TMP1). A_temp/TMP2 is that cosine; outside [−1, 1] it makes y_pow negative and
                // joint 3 NaN.
                x_pow = links[2].a * links[2].a + links[3].d * links[3].d; //d3*d3+d4*d4
                TMP2 = Math.Sqrt(x_pow);
                TMP1 = Math.Atan2(links[3].d, links[2].a);
                A_temp = (Tobj[0, 3] * Tobj[0, 3] + Tobj[1, 3] * Tobj[1, 3] + (Tobj[2, 3] - links[0].d) * (Tobj[2, 3] - links[0].d) - (links[1].d + links[2].d) * (links[1].d + links[2].d) - links[1].a * links[1].a - links[2].a * links[2].a - links[3].d * links[3].d) / (2 * links[1].a);
                y_pow = 1 - (A_temp / TMP2) * (A_temp / TMP2);

                q[0] = Math.Atan2(Math.Sqrt(y_pow), (A_temp / TMP2)) + TMP1;                     //theata3->up solution
                q[3] = Math.Atan2(-Math.Sqrt(y_pow), (A_temp / TMP2)) + TMP1;                    //theata3->down solution

                // Same nearest-branch choice for the elbow against the current joint 3, with the
                // result in q[3].
                TMPS1 = Math.Abs(q_orig[2] - q[0]);
                if (TMPS1 > 3.14159265358979)
                {
                    TMPS1 = 6.28318530717958 - TMPS1;
                }

                TMPS2 = Math.Abs(q_orig[2] - q[3]);
                if (TMPS2 > 3.14159265358979)
                {
                    TMPS2 = 6.28318530717958 - TMPS2;
                }

                if (TMPS1 < TMPS2)
                {
                    q[3] = q[0];
                }

                // z_d3 is the wrist centre's horizontal reach along the direction joint 1 now
                // faces. Together with its height above d1 it gives the angle to the wrist centre,
                // and subtracting that from the elbow-dependent angle atan2(TMPS2, TMPS1) gives
                // joint 2.
                z_d3 = Math.Cos(q[1]) * Tobj[0, 3]
                       + Math.Sin(q[1]) * Tobj[1, 3];

                TMPS1 = Math.Sin(q[3]) * links[3].d + Math.Cos(q[3]) * links[2].a + links[1].a;
                TMPS2 = Math.Cos(q[3]) * links[3].d - Math.Sin(q[3]) * links[2].a;

                q[2] = Math.Atan2(TMPS2, TMPS1) - Math.Atan2(Tobj[2, 3] - links[0].d, (z_d3));

                // Joint 4 candidates: both atan2 calls take the same two terms, built from the
                // tool z axis (column 2 of Tobj) after undoing joints 1-3, with both signs
                // flipped, so they lie π apart. The one nearer the current joint 4 ends in q[4].
                q[0] = Math.Atan2(-Math.Sin(q[1]) * Tobj[0, 2] + Math.Cos(q[1]) * Tobj[1, 2],
                    Math.Cos(q[2] + q[3]) * (Math.Cos(q[1]) * Tobj[0, 2] + Math.Sin(q[1]) * Tobj[1, 2]) - Math.Sin(q[2] + q[3]) * Tobj[2, 2]
                    );

                q[4] = Math.Atan2(-1 * (-Math.Sin(q[1]) * Tobj[0, 2] + Math.Cos(q[1]) * Tobj[1, 2]),
                    -Math.Cos(q[2] + q[3]) * (Math.Cos(q[1]) * Tobj[0, 2] + Math.Sin(q[1]) * Tobj[1, 2]) + Math.Sin(q[2] + q[3]) * Tobj[2, 2]
                    );

                TMPS1 = Math.Abs(q_orig[3] - q[0]);
                if (TMPS1 > 3.14159265358979)
                {
                    TMPS1 = 6.28318530717958 - TMPS1;
                }

                TMPS2 = Math.Abs(q_orig[3] - q[4]);
                if (TMPS2 > 3.14159265358979)
                {
                    TMPS2 = 6.28318530717958 - TMPS2;
                }

                if (TMPS1 < TMPS2)
                {
                    q[4] = q[0];
                }

                // Joints 5 and 6 follow from the chosen joint 4: joint 5 from the tool z axis,
                // joint 6 from the tool x and y axes (columns 0 and 1) in the same rotated frame.
                q[5] = -Math.Atan2(
                    Math.Cos(q[4]) * (Math.Cos(q[2] + q[3]) * (Math.Cos(q[1]) * Tobj[0, 2] + Math.Sin(q[1]) * Tobj[1, 2]) - Math.Sin(q[2] + q[3]) * Tobj[2, 2]) + Math.Sin(q[4]) * (-Math.Sin(q[1]) * Tobj[0, 2] + Math.Cos(q[1]) * Tobj[1, 2]),
                        Math.Sin(q[2] + q[3]) * (Math.Cos(q[1]) * Tobj[0, 2] + Math.Sin(q[1]) * Tobj[1, 2]) + Math.Cos(q[2] + q[3]) * Tobj[2, 2]
                    );

                q[6] = Math.Atan2(
                    -Math.Sin(q[4]) * (Math.Cos(q[2] + q[3])*(Math.Cos(q[1]) * Tobj[0, 0] + Math.Sin(q[1]) * Tobj[1, 0]) - Math.Sin(q[2] + q[3]) * Tobj[2, 0]) + Math.Cos(q[4]) * (-Math.Sin(q[1]) * Tobj[0, 0] + Math.Cos(q[1]) * Tobj[1, 0]),
                        -Math.Sin(q[4])*(Math.Cos(q[2] + q[3])*(Math.Cos(q[1])*Tobj[0, 1] + Math.Sin(q[1])*Tobj[1, 1]) - Math.Sin(q[2] + q[3])*Tobj[2, 1]) + Math.Cos(q[4])*(-Math.Sin(q[1])*Tobj[0, 1] + Math.Cos(q[1])*Tobj[1, 1])
                );

                // q[1]..q[6] become joints 1-6; joints 2 and 3 are negated on output, so the
                // geometry above works in the opposite sense for them.
                inv_q[0] = q[1];
                inv_q[1] = -q[2];
                inv_q[2] = -q[3];
                inv_q[3] = q[4];
                inv_q[4] = q[5];
                inv_q[5] = q[6];

                converge = true;
                return inv_q;
            }
            catch (Exception)
            {
                converge = false;
                return q_orig;
            }
        }

        /// <summary>
        /// Treats joints 4-6 as a wrist whose centre lies d5 back along the tool z axis: joints 1-3
        /// come from that point by triangle geometry, and joints 4-6 from the ZXZ Euler angles of
        /// the rotation left after joints 1-3. Only one arm branch is produced; the current joints
        /// are read only to restore the model afterwards.
        /// </summary>
        public override DenseVector inv_kin_KUKA(DenseMatrix Tobj, ref bool converge)
        {
            DenseVector inv_q = new DenseVector(6);
            DenseVector q_orig = get_q();

            double d1 = links[0].d;
            double a1 = links[0].a;
            double a2 = links[1].a;
            double a3 = links[2].a;
            double d4 = links[3].d;
            // d5 is read from links[5], the last of the six links.
            double d5 = links[5].d;
            double d23 = links[1].d + links[2].d;

            DenseVector wcsOrigin = new DenseVector(3);
            wcsOrigin[0] = Tobj[0, 3];
            wcsOrigin[1] = Tobj[1, 3];
            wcsOrigin[2] = Tobj[2, 3];

            DenseMatrix Rend = (DenseMatrix)Tobj.SubMatrix(0, 3, 0, 3);

            try
            {
                double[] q = new double[7]; //STAUBLI,Kuka采用的DH参数构型不一样的原因，多加了一个0
                wcsOrigin[0] = wcsOrigin[0] - d5 * Rend[0, 2];
                wcsOrigin[1] = wcsOrigin[1] - d5 * Rend[1, 2];
                wcsOrigin[2] = wcsOrigin[2] - d5 * Rend[2, 2];


                // With a lateral shoulder offset d23 the wrist centre is off the plane joint 1
                // points at. Rotating its xy projection by asin(d23/L) and shrinking it to length
                // sqrt(L² − d23²) gives a point without that offset, which the formulas below,
                // written without d23, can use. Example: xy (5,0), d23 = 3: rotated to (4,3),
                // normalised (0.8,0.6), scaled by 4 to (3.2,2.4).
                if (robotType == EnumRobotType.STAUBLI)
                {
                    DenseVector vec = new DenseVector(2);
                    vec[0] = wcsOrigin[0];
                    vec[1] = wcsOrigin[1];

                    double L = vec.L2Norm();

                    double z = Math.Sqrt(L * L - d23 * d23);
                    double sinRotation = d23 / L;

                    DenseMatrix rVec = new DenseMatrix(2, 2);
                    rVec[0, 0] = Math.Sqrt(1 - sinRotation * sinRotation);
                    rVec[1, 1] = rVec[0, 0];
                    rVec[0, 1] = -sinRotation;
                    rVec[1, 0] = sinRotation;
                    DenseVector rzn = z * (DenseVector)(rVec * vec).Normalize(2.0);
                    wcsOrigin[0] = rzn[0];
                    wcsOrigin[1] = rzn[1];
                }

                // Flags hold the signs of the wrist centre's x and y, the point joint 1 turns to:
                // 1 for non-negative, 0 for negative.
                double xNonNegative = 1, yNonNegative = 1;
                if (wcsOrigin[0] < 0)
                {
                    xNonNegative = 0;
                }
                if (wcsOrigin[1] < 0)
                {
                    yNonNegative = 0;
                }

                // Together these two lines form atan2(y, x) from an arcsine in [−π/2, π/2]: for x
                // < 0 it reflects to π − q when y ≥ 0, or to −π − q when y < 0. Example: (x, y) =
                // (−1, 1): asin gives π/4, then π − π/4 = 3π/4. A wrist centre on the z axis gives
                // 0/0 and NaN.
                q[1] = Math.Asin(wcsOrigin[1] / Math.Sqrt(wcsOrigin[1] * wcsOrigin[1] + wcsOrigin[0] * wcsOrigin[0]));
                q[1] = ((1 - xNonNegative) * (Math.PI - q[1]) + q[1] * xNonNegative) * yNonNegative + ((1 - xNonNegative) * (-Math.PI - q[1]) + q[1] * xNonNegative) * (1 - yNonNegative);

                // The shoulder sits |a1| out from the base axis (the inner square root reduces to
                // |a1|) and d1 up. elevation is the angle of the line from it to the wrist centre
                // above the horizontal, kept in (−π/2, π/2) by Math.Atan, and armLength is that
                // line's length.
                double elevation = Math.Atan((wcsOrigin[2] - d1) / (Math.Sqrt(wcsOrigin[0] * wcsOrigin[0] + wcsOrigin[1] * wcsOrigin[1]) - Math.Sqrt(a1 * Math.Sin(q[1]) * (a1 * Math.Sin(q[1])) + a1 * Math.Cos(q[1]) * (a1 * Math.Cos(q[1]))))); //计算第三轴与第二轴xy平面的夹角
                double armLength = Math.Sqrt((wcsOrigin[2] - d1) * (wcsOrigin[2] - d1) + Math.Pow((Math.Sqrt(wcsOrigin[0] * wcsOrigin[0] + wcsOrigin[1] * wcsOrigin[1]) - Math.Sqrt(a1 * Math.Sin(q[1]) * (a1 * Math.Sin(q[1])) + a1 * Math.Cos(q[1]) * (a1 * Math.Cos(q[1])))), 2)); //计算原点到0123联动的那个点的长度
                // Law of cosines in the triangle of upper arm a2, forearm sqrt(a3² + d4²) and
                // armLength: shoulderAngle is the angle at the shoulder, forearmAngle the angle at
                // the wrist centre. An out-of-reach target pushes an argument outside [−1, 1],
                // Acos returns NaN, and inv_kin falls back.
                double shoulderAngle = Math.Acos((a3 * a3 + d4 * d4 - a2 * a2 - armLength * armLength) / (-2 * a2 * armLength));
                double forearmAngle = Math.Acos((a2 * a2 - (a3 * a3 + d4 * d4) - armLength * armLength) / (-2 * Math.Sqrt(a3 * a3 + d4 * d4) * armLength));
                q[2] = shoulderAngle + elevation;
                // Joint 3 is π/2 less both base angles of that triangle, less the forearm's fixed
                // tilt atan(a3/d4); with a3 = 0 the tilt term is zero.
                q[3] = (Math.PI / 2) - (forearmAngle + shoulderAngle) - Math.Atan(a3 / d4);



                inv_q[0] = q[1];
                inv_q[1] = q[2];
                inv_q[2] = q[3];


                // Joints 1-3 get the arm angles and 4-6 get zero, so the rotation part of kine()
                // is the frame the wrist starts from. Its inverse times the target rotation is
                // what the wrist must still supply.
                set_q(q[1],1);
                set_q(q[2],2);
                set_q(q[3],3);
                set_q(0, 4);
                set_q(0, 5);
                set_q(0, 6);


                DenseMatrix kine_rot=(DenseMatrix)kine().SubMatrix(0, 3, 0, 3);
                DenseVector wristEuler = GlobalMembersHomogen.ieulzxz((DenseMatrix)kine_rot.Inverse() * Rend);

                // Joint 4 = -π/2 - wristEuler[0], wrapped into [-2π, 2π]. Unlike the PUMA path, no
                // candidate is chosen by nearness to the current pose.
                inv_q[3] = (Math.PI / 2) - (wristEuler[0]);
                inv_q[3] = inv_q[3] - (Math.PI);


                while (inv_q[3] < -2 * Math.PI)
                {
                    inv_q[3] = inv_q[3] + 2 * Math.PI;
                }

                while (inv_q[3] > 2 * Math.PI)
                {
                    inv_q[3] = inv_q[3] - 2 * Math.PI;
                }
                inv_q[4] = -wristEuler[1];

                // Equals 2π + wristEuler[1]. The loops below bring it into [0, 2π].
                inv_q[4] = Math.PI + (Math.PI - inv_q[4]);


                while (inv_q[4] < (0.0))
                {
                    inv_q[4] = inv_q[4] + 2 * Math.PI;
                }

                while (inv_q[4] > 2 * Math.PI)
                {
                    inv_q[4] = inv_q[4] - 2 * Math.PI;
                }

                // Joint 6 = wristEuler[2] + 3π/2, wrapped into [-2π, 2π].
                inv_q[5] = (Math.PI / 2) + (wristEuler[2]);
                inv_q[5] = inv_q[5] + (Math.PI);

                while (inv_q[5] < -2 * Math.PI)
                {
                    inv_q[5] = inv_q[5] + 2 * Math.PI;
                }

                while (inv_q[5] > 2 * Math.PI)
                {
                    inv_q[5] = inv_q[5] - 2 * Math.PI;
                }

                // Puts back the joints read at entry, so on success the call leaves the model's
                // pose as it found it.
                set_q(q_orig);
                converge = true;
                return inv_q;
            }
            catch (Exception)
            {
                converge = false;
                return q_orig;
            }
        }

        /// <summary>
        /// Joint 1 takes the target height less links[0].joint_offset, joints 2 and 3 form a planar
        /// two-link arm reaching the target's x and y, joints 4 and 5 are set to 0, and joint 6
        /// makes up the target's yaw fRz. No other part of the target rotation is used.
        /// </summary>
        public override DenseVector inv_kin_BuS_Scara(DenseMatrix Tobj, ref bool converge)
        {
            DenseVector inv_q = new DenseVector(6);
            DenseVector q_orig = get_q();

            double dOffset = links[0].joint_offset;
            double A1 = links[1].a;
            double A2 = links[2].a;

            DenseVector pos = new DenseVector(3);
            pos[0] = Tobj[0, 3];
            pos[1] = Tobj[1, 3];
            pos[2] = Tobj[2, 3];

            DenseMatrix R_03 = (DenseMatrix)Tobj.SubMatrix(0, 3, 0, 3);
            double fRz = Math.Atan2(R_03[1, 0], R_03[0, 0]);

            try
            {
                double nx = pos[0];
                double ny = pos[1];

                double reachSquared = nx * nx + ny * ny;
                double reach = Math.Sqrt(reachSquared);

                double l1squared = A1 * A1;
                double l2squared = A2 * A2;
                // m is cos γ, where γ is the angle between the two links at the elbow, with reach
                // as the third side of the triangle.
                double m = (l1squared + l2squared - reachSquared) / (2 * A1 * A2); //Cosine Law
                // Clamping turns out-of-reach targets into a fully stretched or folded arm instead
                // of NaN. A target on the base axis still gives NaN through ny/reach.
                if (m > 1)
                    m = 1;
                else if (m < -1)
                    m = -1;
                double gamma = Math.Acos(m);

                // alpha is the angle at the base between link 1 and the line to the target.
                // Example: A1 = A2 = 1, target (1,1): reach² = 2 gives m = 0 and γ = π/2 above,
                // and here m = 2/(2√2), so alpha = π/4.
                m = (l1squared - l2squared + reachSquared) / (2 * A1 * reach);
                if (m > 1)
                    m = 1;
                else if (m < -1)
                    m = -1;
                double alpha = Math.Acos(m);

                DenseVector elbowCandidates = new DenseVector(2);
                // Two mirror elbow solutions, π-γ and π+γ. The one nearer the current joint 3
                // wins, and ties go to elbowCandidates[0].
                elbowCandidates[0] = Math.PI - gamma;
                elbowCandidates[1] = 2 * Math.PI - elbowCandidates[0];

                double gap1 = Math.Abs(elbowCandidates[0] - q_orig[2]);
                if (gap1 > Math.PI)
                {
                    gap1 = 2 * Math.PI - gap1;
                }

                double gap2 = Math.Abs(elbowCandidates[1] - q_orig[2]);
                if (gap2 > Math.PI)
                {
                    gap2 = 2 * Math.PI - gap2;

                }

                double q1, q2;
                // The target's base direction is rebuilt in [0, 2π) from asin(ny/reach) and the
                // signs of nx and ny; the first elbow branch subtracts alpha from it, the second
                // adds it. Example continued: direction π/4, so the first branch gives q1 = 0 with
                // q2 = π/2 (link 1 to (1,0), link 2 up to (1,1)), and the second gives q1 = π/2
                // with q2 = 3π/2.
                if (gap1 <= gap2)
                {
                    q2 = elbowCandidates[0];

                    if (ny >= 0)
                    {
                        double angle = Math.Asin(ny / reach);
                        if (nx >= 0)
                        {
                            q1 = angle - alpha;
                        }
                        else
                        {
                            q1 = Math.PI - angle - alpha;
                        }
                    }
                    else
                    {
                        double angle = -Math.Asin(ny / reach);
                        if (nx <= 0)
                        {
                            q1 = Math.PI + angle - alpha;
                        }
                        else
                        {
                            q1 = 2 * Math.PI - angle - alpha;
                        }
                    }
                }
                else
                {
                    q2 = elbowCandidates[1];

                    if (ny >= 0)
                    {
                        double angle = Math.Asin(ny / reach);
                        if (nx >= 0)
                        {
                            q1 = angle + alpha;
                        }
                        else
                        {
                            q1 = Math.PI - angle + alpha;
                        }
                    }
                    else
                    {
                        double angle = -Math.Asin(ny / reach);
                        if (nx <= 0)
                        {
                            q1 = Math.PI + angle + alpha;
                        }
                        else
                        {
                            q1 = 2 * Math.PI - angle + alpha;
                        }
                    }
                }

                // Both angles are wrapped into (−π, π]; in the example q2 = 3π/2 becomes −π/2.
                while (q1 <= -Math.PI)
                {
                    q1 += 2 * Math.PI;
                }
                while (q1 > Math.PI)
                {
                    q1 -= 2 * Math.PI;
                }

                while (q2 <= -Math.PI)
                {
                    q2 += 2 * Math.PI;
                }
                while (q2 > Math.PI)
                {
                    q2 -= 2 * Math.PI;
                }

                inv_q[0] = pos[2] - dOffset;
                inv_q[1] = q1;
                inv_q[2] = q2;
                inv_q[3] = 0;
                inv_q[4] = 0;
                // Joint 6 is q1 + q2 − fRz, the negated difference between the target yaw and the
                // arm's heading, then wrapped into (−π, π]. Example: q1 = 0, q2 = π/2, fRz = 0
                // gives π/2.
                inv_q[5] = -(fRz - q2 - q1);
                while (inv_q[5] <= -Math.PI)
                {
                    inv_q[5] += 2 * Math.PI;
                }
                while (inv_q[5] > Math.PI)
                {
                    inv_q[5] -= 2 * Math.PI;
                }


                // Writes back the joints read at entry; this method makes no other set_q call.
                set_q(q_orig);
                converge = true;

                return inv_q;
            }
            catch (Exception)
            {
                converge = false;
                return q_orig;
            }
        }

        /// <summary>
        /// Partial derivative of the end pose with respect to joint i (1-based, valid 1..dof), as a
        /// rotation part dRot and a position part dp, both in the base frame. Immobile links give
        /// zeros.
        /// </summary>
        public override void dTdqi(ref DenseMatrix dRot, ref DenseVector dp, int i)
        {
            #region 变量声明
            //DH，严格解释请见论文
            int j;
            if (i < 1 || i > dof)
            {
                error(Language.l.e());
            }
            #endregion

            #region i很小的部分
            if (links[i - 1].immobile) //不动的部分 dRot和dp都是0，在转之前而已
            {
                dRot = DenseMatrix.Create(3, 3, (int r, int c) => { return 0; });
                dp = DenseVector.Create(3, (int x) => { return 0; });
            }
            #endregion

            #region 没问题的执行下面部分
            else if (links[i - 1].joint_type == 0) //RZ(theta)
            {
                // For a revolute joint the end rotation is R_{i−1}·Rz(θ)·rest, so its derivative
                // is R_{i−1}·S(z)·rest, with S(z) the skew matrix of the unit z axis. dRot first
                // becomes R_{i−1}, the product of links 1..i−1; the next loop forms R_{i−1}·S(z),
                // whose column 0 is R_{i−1}'s column 1, column 1 its negated column 0, and column
                // 2 zero.
                DenseMatrix dRdThetai = DenseMatrix.Create(3, 3, (int r, int c) => { return 0; });
                DenseMatrix Rni = links[i - 1].R;
                DenseVector dpni = links[i - 1].p;

                #region 计算dRdThetai
                dRot = DenseMatrix.CreateIdentity(3);
                for (j = 1; j < i; j++)
                {
                    dRot *= links[j - 1].R;
                }
                for (j = 1; j <= 3; j++)
                {
                    dRdThetai[j - 1, 0] = dRot[j - 1, 1];
                    dRdThetai[j - 1, 1] = -dRot[j - 1, 0];
                }                          // dRdThetai = dRot/dqi   means partial derivative
                #endregion

                #region 剩下的DH path的部分转一遍
                // Chains links i..dof from frame i−1, so dpni becomes the end position and Rni the
                // end rotation relative to that frame. Each step adds the next offset in the
                // current rotation before extending the rotation, so the two updates must stay in
                // this order. The compound operators bind new MathNet results and leave
                // links[i−1].R and .p unchanged.
                for (j = i + 1; j <= dof; j++)
                {
                    dpni += Rni * links[j - 1].p;  // dp = dpni ,dpni = dpni*dqi
                    Rni *= links[j - 1].R;
                }
                #endregion

                #region 输出值
                // dp is the joint axis crossed with the lever from the joint to the end point, and
                // dRot is the derivative of the end rotation.
                dp = dRdThetai * dpni;
                dRot = dRdThetai * Rni;
                #endregion
            }
            #endregion

            #region 问题与上面一样
            else
            {
                // Prismatic joint: the rotation does not change, so dRot is zero, and the end
                // moves along joint i's axis, the unit z of frame i−1. The loop turns it into the
                // base frame by applying R_{i−1}, …, R_1 from the inside out.
                dRot = DenseMatrix.Create(3, 3, (int r, int c) => { return 0; });
                dp = DenseVector.Create(3, (int i0) => { return 0; });
                dp[2] = 1;
                for (j = i - 1; j >= 1; j--)
                {
                    dp = links[j - 1].R * dp;
                }
            }
            #endregion
        }

        /// <summary>
        /// Packs the two parts into a 4×4 homogeneous derivative; the bottom row stays zero because
        /// T's constant row 0 0 0 1 has zero derivative.
        /// </summary>
        public override DenseMatrix dTdqi(int i)
        {
            DenseMatrix dTi = new DenseMatrix(3, 3);
            DenseMatrix dTi_total = DenseMatrix.Create(4, 4, (int r, int c) => { return 0; });
            DenseVector dp = new DenseVector(3);
            dTdqi(ref dTi,ref dp, i);

            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    dTi_total[row, col] = dTi[row, col];
                }
            }

            for (int row = 0; row < 3; row++)
            {
                dTi_total[row, 3] = dp[row];
            }

            return dTi_total;
        }

        /// <summary>
        /// Geometric 6×dof Jacobian of the chain's end: rows 0-2 give linear velocity, rows 3-5
        /// angular velocity. A revolute column is z × (p_end − p_joint) over z; a prismatic column
        /// is z over zero. With ref ≠ 0 both halves are expressed in frame ref.
        /// </summary>
        public override DenseMatrix jacobian(int endlink, int @ref)
        {
            #region 变量声明

            int ii, jj;
            DenseMatrix J = new DenseMatrix(6, dof);
            DenseVector rt = new DenseVector(3);
            DenseVector z = new DenseVector(3);

            #endregion

            get_available_dof(endlink);

            #region 错误检测

            if (@ref < 0 || @ref > dof)
            {
                error(Language.l.F());
            }

            #endregion

            #region 建立世界坐标
            // Fills the shared R and p, starting from R[0] and p[0], with each frame's rotation
            // and origin in the base frame; p[dof] is the end point. Each entry uses the one
            // before, so the loop must run upward.
            for (ii = 1; ii <= dof; ii++)
            {
                R[ii] = R[ii - 1] * links[ii - 1].R;
                p[ii] = p[ii - 1] + R[ii - 1] * links[ii - 1].p;
            }

            #endregion

            // ii and jj advance together, so column jj belongs to the joint whose axis is the z of
            // frame ii.
            ii = 0; //0-indexed
            jj = 0; //0-indexed
            while (jj < dof)
            {
                if (links[ii].immobile) //在活动范围内的，在移动之前的永远不会动
                {
                    J[0, ii] = J[1, ii] = J[2, ii] = J[3, ii] = J[4, ii] = J[5, ii] = 0;
                    J[ii, ii] = 1; //该处为保证indexed的是（i，i）恒为1，+增加其他比如刀具库坐标等
                }
                else if (links[ii].joint_type == 0) //R type joint
                {
                    // The joint turns about the z axis of frame ii, so the axis is column 2 of
                    // R[ii] and the lever starts at p[ii].
                    z[0] = R[ii][0, 2];
                    z[1] = R[ii][1, 2];
                    z[2] = R[ii][2, 2];
                    rt = p[dof] - p[ii];
                    //第ii个关节节点到集体吧其他杆子看成一个老house，然后从ii节点处到house的距离向量，p集体
                    z = CrossProduct(z, rt);           //DH叉乘处理 Oi - O(i-1)，o_i是世界坐标下的坐标，o(i-1)也是世界坐标下的坐标
                    J[0, jj] = z[0];
                    J[1, jj] = z[1];
                    J[2, jj] = z[2];
                    J[3, jj] = R[ii][0, 2];
                    J[4, jj] = R[ii][1, 2];
                    J[5, jj] = R[ii][2, 2];
                }
                else
                {
                    // Prismatic joint: the end moves along the axis with no rotation.
                    J[0, jj] = R[ii][0, 2];
                    J[1, jj] = R[ii][1, 2];
                    J[2, jj] = R[ii][2, 2];
                    J[3, jj] = J[4, jj] = J[5, jj] = 0;
                }

                jj++;
                ii++;
            }


            // Premultiplies by the block-diagonal matrix [Rᵀ 0; 0 Rᵀ] of R[ref]: Stack places
            // matrices one above the other and Append places them side by side. ref = 0 keeps the
            // base frame.
            if (@ref != 0)
            {
                DenseMatrix H0 = DenseMatrix.Create(3, 3, (int m, int n) => 0);
                DenseMatrix rot = (DenseMatrix)R[@ref].Transpose();//Rref ，就是相对与Rref才开始看旋转向量
                J = (DenseMatrix)(rot.Stack(H0).Append(H0.Stack(rot)) * J);
            }

            return J;
        }

        /// <summary>
        /// Time derivative of the Jacobian above at joint rates qp, with the same rows and ref
        /// handling. A forward pass fills w (each frame's angular velocity, in that frame), R, p
        /// and pp (the base-frame rate of each origin); the columns then apply the product rule to
        /// the Jacobian entries. Immobile columns are all zero here, with no diagonal 1.
        /// </summary>
        public override DenseMatrix jacobian_dot(int @ref, DenseVector qp)
        {
            #region 变量声明
            int ii, jj;
            DenseMatrix J = new DenseMatrix(6, dof);
            DenseVector rt = new DenseVector(3);
            DenseVector z = new DenseVector(3);

            DenseVector p_rt = new DenseVector(3);
            DenseVector p_z = new DenseVector(3);
            #endregion

            get_available_dof();

            #region 错误检测
            if (@ref < 0 || @ref > dof)
            {
                error(Language.l.F());
            }
            #endregion

            #region 建立运动变化量空间和世界坐标系
            for (ii = 1; ii <= dof; ii++)
            {
                DenseMatrix tR_trans = (DenseMatrix)links[ii - 1].R.Transpose();
                // w0 ,R0 是固定不动的；w1 是由0轴带动的，位置处于1轴的局部坐标系中，所以需要R1的转置来坐标变换
                // qp这一维度是空间旋转角速度
                // R_(i,i-1) = T_i*z , T_i =[0,0,1].転置
                // p_(i,i) = 0，原点坐标
                if (links[ii - 1].joint_type == 0)
                {
                    // A revolute joint adds its rate about the previous z axis (z0) before the sum
                    // is turned into frame ii by the transposed link rotation; any other joint
                    // type only carries the velocity over.
                    w[ii] = tR_trans * (w[ii - 1] + z0 * qp[ii - 1]);
                }
                else
                {
                    w[ii] = tR_trans * w[ii - 1];
                }

                // 建立局部坐标系的图样，同样，p_i = 最终轴的位置 - 各个坐标系的位置， T0到Tn的相对坐标向量
                R[ii] = R[ii - 1] * links[ii - 1].R;
                p[ii] = p[ii - 1] + R[ii - 1] * links[ii - 1].p;

                // Robot Jacobian:求解机器人末端的线速度和角速度，可见“现代机器人学”P73
                // pp多维一致，旋转向量的叉乘等于线速度
                pp[ii] = pp[ii - 1] + CrossProduct(R[ii] * w[ii], R[ii - 1] * links[ii - 1].p);      /* d(p_i)/dt = d(p_i-1)/dt + omega_i */
                                                                                                      // 相当于对向量p_i求微分
                if (links[ii - 1].joint_type != 0)
                {
                    // A sliding joint adds its own rate along its axis.
                    pp[ii] += R[ii - 1] * z0 * qp[ii - 1];
                }
            }
            #endregion

            ii = 1; //1-indexed
            jj = 1; //1-indexed
            while (jj <= dof)
            {
                if (links[ii - 1].immobile)
                {
                    J[0, ii - 1] = J[1, ii - 1] = J[2, ii - 1] = J[3, ii - 1] = J[4, ii - 1] = J[5, ii - 1] = 0;
                }
                else if (links[ii - 1].joint_type == 0)
                {
                    // Revolute column: ż = ω × z fills the angular rows, and d/dt(z × r) = ż × r +
                    // z × ṙ fills the linear rows, with r = p_end − p_joint and ṙ taken from pp. z
                    // holds the axis until the cross products, then the linear result.
                    rt = p[dof] - p[ii - 1];
                    p_rt = pp[dof] - pp[ii - 1];

                    z[0] = R[ii - 1][0, 2];
                    z[1] = R[ii - 1][1, 2];
                    z[2] = R[ii - 1][2, 2];

                    p_z = CrossProduct(R[ii - 1] * w[ii - 1], z);
                    J[3, jj - 1] = p_z[0];
                    J[4, jj - 1] = p_z[1];
                    J[5, jj - 1] = p_z[2];

                    z = CrossProduct(p_z, rt) + CrossProduct(z, p_rt);            /* get UE p.34 order of operations */
                    J[0, jj - 1] = z[0];
                    J[1, jj - 1] = z[1];
                    J[2, jj - 1] = z[2];
                }
                else
                {
                    // A sliding axis turns with the links before it: its linear rows are ω × z.
                    p_z = CrossProduct(R[ii - 1] * w[ii - 1], (DenseVector)R[ii - 1].Column(2));
                    J[0, jj - 1] = p_z[0];
                    J[1, jj - 1] = p_z[1];
                    J[2, jj - 1] = p_z[2];
                    J[3, jj - 1] = J[4, jj - 1] = J[5, jj - 1] = 0;
                }
                jj++;
                ii++;
            }

            // Same block-diagonal frame change as in jacobian.
            if (@ref != 0)
            {
                DenseMatrix H0 = DenseMatrix.Create(3, 3, (int m, int n) => 0);
                DenseMatrix rot = (DenseMatrix)R[@ref].Transpose();

                J = (DenseMatrix)(rot.Stack(H0).Append(H0.Stack(rot)) * J);
            }

            return J;
        }


        /// <summary>
        /// Robot_basic builds the links first, then the robot is classified, so robotType is set
        /// before any inv_kin call.
        /// </summary>
        public RobotDH(DenseMatrix initrobot,DenseMatrix initmotor) : base(initrobot,initmotor, true, false)
        {
            robotType_inv_kin();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// The tests run in order and the first match wins: a PUMA check, then SCARA when links[3]
        /// and links[4] are immobile, then STAUBLI when links[2].d lies outside ±0.0001, and KUKA
        /// otherwise.
        /// </summary>
        public override void robotType_inv_kin()
        {
            // robotType 主要和inver kine的类型有关
            if (GlobalMembersRobot.Puma_DH(this))
            {
                robotType = EnumRobotType.PUMA;
            }
            else if (links[3].immobile && links[4].immobile)
            {
                robotType = EnumRobotType.BuS_SCARA;
            }
            else if (links[2].d > 0.0001 || links[2].d < -0.0001)
            {
                robotType = EnumRobotType.STAUBLI;
            }
            else
            {
                robotType = EnumRobotType.KUKA;
            }

        }

        /// <summary>
        /// Base-frame Jacobian of the whole chain, through jacobian(0) and then jacobian(dof, 0).
        /// </summary>
        public override DenseMatrix jacobian()
        {
            return jacobian(0);
        }

        public override DenseMatrix jacobian(int @ref)
        {
            return jacobian(dof, @ref);
        }

        /// <summary>
        /// Per joint i: ½·m·v·v + ½·w·I·w of link i (v of its centre of mass) plus ½·Im·(Gr·qd)²
        /// of its rotor, at the current joint positions. The velocities follow the forward pass
        /// of the Newton-Euler recursion, from a base at rest.
        /// </summary>
        public override DenseVector kinetic_energy(DenseVector qd)
        {
            // wi and vi carry angular and linear velocity from link to link, starting at zero, and
            // each step expresses them in the new link's frame.
            DenseVector E = new DenseVector(dof);
            DenseVector wi = new DenseVector(3);
            DenseVector vi = new DenseVector(3);
            for (int i = 1; i <= dof; i++)
            {
                Link l = links[i - 1];
                DenseMatrix Ri = (DenseMatrix)l.R.Transpose();
                if (l.joint_type == 0)
                {
                    wi = Ri * (wi + z0 * qd[i - 1]);
                    vi = Ri * vi;
                }
                else
                {
                    wi = Ri * wi;
                    vi = Ri * (vi + z0 * qd[i - 1]);
                }
                // vi moves on by ω × link_origin(i), and vc adds ω × l.r to reach the centre of
                // mass.
                vi = vi + CrossProduct(wi, link_origin(i));
                DenseVector vc = vi + CrossProduct(wi, l.r);
                // Example: m = 2, |vc| = 1, no rotation and a still rotor give 0.5·2·1 = 1.
                E[i - 1] = 0.5 * (l.m * vc.DotProduct(vc) + wi.DotProduct(l.I * wi) + l.Im * l.Gr * l.Gr * qd[i - 1] * qd[i - 1]);
            }
            return E;
        }

        /// <summary>
        /// Right-handed a × b on the first three entries. Example: (1,0,0) × (0,1,0) = (0,0,1).
        /// </summary>
        public DenseVector CrossProduct(DenseVector a, DenseVector b)
        {
            DenseVector c = new DenseVector(3);
            c[0] = a[1]*b[2] - a[2]*b[1];
            c[1] = a[2]*b[0] - a[0]*b[2];
            c[2] = a[0]*b[1] - a[1]*b[0];
            return c;
        }
    }
}
