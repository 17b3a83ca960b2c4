using System;
using System.Reflection;
using MathNet.Numerics.LinearAlgebra.Double;
using SiMoRob;
using Xunit;

namespace Path3D.Tests
{
    // Robot's kinematics and dynamics answer zeros until a key is set, and no key passes, so
    // these tests work on RobotDH (Robot's base, built from the same L and E matrices) and on
    // Robot's Newton-Euler routines behind the check.
    public class RobotTests
    {
        const double H = Math.PI / 2;
        const double G = 9.81;

        // Exposes the solver RobotDH picked for its table.
        class Probe : RobotDH
        {
            public Probe(DenseMatrix L, DenseMatrix E) : base(L, E) { }
            public EnumRobotType Type { get { return robotType; } }
        }

        // One L row per link: type, theta, d, a, alpha, offset, mass, centre of mass, inertia, immobile.
        static DenseMatrix Links(double[] alpha, double[] a, double[] d, double[] offset)
        {
            var L = new DenseMatrix(6, 17);
            for (int i = 0; i < 6; i++)
            {
                L[i, 1] = offset[i];
                L[i, 2] = d[i];
                L[i, 3] = a[i];
                L[i, 4] = alpha[i];
                L[i, 5] = offset[i];
            }
            return L;
        }

        static DenseMatrix Puma()
        {
            return Links(new[] { H, 0, -H, H, -H, 0 }, new[] { 0, 0.4318, 0.0203, 0, 0, 0 },
                new[] { 0.6, 0, 0.15005, 0.4318, 0, 0.1 }, new double[6]);
        }

        static DenseMatrix Kuka()
        {
            return Links(new[] { H, 0, H, -H, H, 0 }, new[] { 0.35, 1.15, 0.041, 0, 0, 0 },
                new[] { 0.675, 0, 0, 1.2, 0, 0.215 }, new[] { 0, 0, 0, Math.PI, Math.PI, Math.PI });
        }

        // Vertical stroke, two planar links, a fixed flip that points the tool down, tool rotation.
        static DenseMatrix Scara()
        {
            var L = Links(new[] { 0, 0, 0, Math.PI, 0, 0 }, new[] { 0, 0.4, 0.3, 0, 0, 0 },
                new double[6], new[] { 0.2, 0, 0, 0, 0, 0 });
            L[0, 0] = 1;
            L[0, 1] = 0;
            L[0, 2] = 0.5;
            L[3, 16] = L[4, 16] = 1;
            return L;
        }

        static DenseMatrix Motors()
        {
            return new DenseMatrix(6, 4);
        }

        static DenseVector V(params double[] x)
        {
            return DenseVector.OfArray(x);
        }

        static double AngleDiff(double x, double y)
        {
            return Math.Abs(Math.IEEERemainder(x - y, 2 * Math.PI));
        }

        static object Call(Robot robot, string routine, params object[] args)
        {
            return typeof(Robot).GetMethod(routine, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(robot, args);
        }

        // The second KUKA pose tilts the tool so the flange and the wrist centre lie on either side
        // of the y axis; joint 1 turns to the wrist centre. The immobile SCARA joints 4 and 5 get
        // values the links must ignore; the second SCARA pose turns the tool's yaw past π/2.
        [Theory]
        [InlineData("puma", EnumRobotType.PUMA, 0.3, 0.4, -0.5, 0.6, 1.0, -0.7)]
        [InlineData("kuka", EnumRobotType.KUKA, 0.3, 0.4, -0.5, 0.6, 1.0, -0.7)]
        [InlineData("kuka", EnumRobotType.KUKA, 1.4, -0.3, 0.0, -1.4, 1.7, -0.4)]
        [InlineData("scara", EnumRobotType.BuS_SCARA, 0.3, 0.4, 1.1, 0.7, -0.4, 0.5)]
        [InlineData("scara", EnumRobotType.BuS_SCARA, 0.3, 1.2, 1.1, 0.7, -0.4, -0.2)]
        public void ForwardThenInverseKinematicsReturnsTheJoints(string arm, EnumRobotType type, params double[] joints)
        {
            var L = arm == "puma" ? Puma() : arm == "kuka" ? Kuka() : Scara();
            var robot = new Probe(L, Motors());
            Assert.Equal(type, robot.Type);
            var q = V(joints);

            // The pose as Robot.ComputeTaskState reports it, turned back into the target
            // Robot.InverseKinematics builds, solved from a nearby seed as the program does.
            robot.set_q(q);
            var T = robot.kine();
            var rpy = GlobalMembersHomogen.irpy(T);
            var Tdes = GlobalMembersHomogen.trans(V(T[0, 3], T[1, 3], T[2, 3])) * GlobalMembersHomogen.rotz(rpy[2])
                * GlobalMembersHomogen.roty(rpy[1]) * GlobalMembersHomogen.rotx(rpy[0]);
            robot.set_q((DenseVector)(q + 0.05));
            var qi = robot.inv_kin(Tdes, 0);

            for (int k = 0; k < 6; k++)
            {
                Assert.True(AngleDiff(qi[k], robot.links[k].immobile ? 0 : q[k]) < 1e-6, arm + " joint " + k + ": " + qi[k]);
            }
        }

        [Fact]
        public void JacobianAndItsDerivativeMatchFiniteDifferencesOfKine()
        {
            var robot = new RobotDH(Kuka(), Motors());
            var q = V(0.3, 0.4, -0.5, 0.6, 1.0, -0.7);
            var qp = V(0.5, -0.3, 0.8, 1.1, -0.6, 0.9);
            const double h = 1e-6;
            robot.set_q(q);
            var J = robot.jacobian();
            var T = robot.kine();
            for (int j = 0; j < 6; j++)
            {
                var dq = new DenseVector(6);
                dq[j] = h;
                robot.set_q(q + dq);
                var Tp = robot.kine();
                robot.set_q(q - dq);
                var dT = (Tp - robot.kine()) / (2 * h);
                // Angular rate from dR·Rᵀ = S(w).
                var S = dT.SubMatrix(0, 3, 0, 3) * T.SubMatrix(0, 3, 0, 3).Transpose();
                var col = V(dT[0, 3], dT[1, 3], dT[2, 3], S[2, 1], S[0, 2], S[1, 0]);
                Assert.True((J.Column(j) - col).L2Norm() < 1e-6, "column " + j);
            }

            robot.set_q(q);
            var Jdot = robot.jacobian_dot(0, qp);
            robot.set_q(q + qp * h);
            var J1 = robot.jacobian();
            robot.set_q(q - qp * h);
            Assert.True((Jdot - (J1 - robot.jacobian()) / (2 * h)).FrobeniusNorm() < 1e-6);
        }

        [Fact]
        public void NewtonEulerTorquesAtRestEqualTheGravityLoad()
        {
            // Only the upper arm (link 2) weighs: m at its middle, half a2 behind the elbow frame.
            const double m = 12, a2 = 1.15;
            var L = Kuka();
            L[1, 6] = m;
            L[1, 7] = -a2 / 2;
            var robot = new Robot(L, Motors());
            var q = V(0.8, 0.4, -0.5, 0.6, 1.0, -0.7);
            var zero = new DenseVector(6);
            var expected = V(0, m * G * a2 / 2 * Math.Cos(q[1]), 0, 0, 0, 0);
            var f = new DenseVector(3);

            var tau = (DenseVector)Call(robot, "pares_newton_euler", q, zero, zero, f, f);
            Assert.True((tau - expected).L2Norm() < 1e-9, tau.ToString());

            // jacobian() leaves world-frame origins in p[]; the recursion must not read them.
            robot.set_q(V(0.1, 1.2, 0.3, 0, 0.5, 0));
            robot.jacobian();
            robot.jacobian_dot(0, zero);
            tau = (DenseVector)Call(robot, "pares_newton_euler", q, zero, zero, f, f);
            Assert.True((tau - expected).L2Norm() < 1e-9, tau.ToString());
        }

        [Fact]
        public void KineticEnergyOfAMovingJointIsHalfIOmegaSquared()
        {
            // Link 1 turns about the vertical, which is its frame's y axis (alpha1 = π/2). The
            // frame sits at the shoulder, a1 out from the axis, and the centre of mass r further
            // along x. The rotor adds Im·Gr² to the inertia the joint sees.
            const double m = 5, a1 = 0.35, r = 0.2, Iyy = 0.3, Im = 1e-4, Gr = 50, w = 1.5;
            var L = Kuka();
            L[0, 6] = m;
            L[0, 7] = r;
            L[0, 13] = Iyy;
            var E = Motors();
            E[0, 0] = Im;
            E[0, 1] = Gr;
            var robot = new Robot(L, E);
            robot.q = V(0.3, 0.4, -0.5, 0.6, 1.0, -0.7);

            var energy = ((SiMoRob.SerialRobot.SerialRobot)robot).kinetic_energy(V(w, 0, 0, 0, 0, 0));

            Assert.Equal(0.5 * (Iyy + m * (a1 + r) * (a1 + r) + Im * Gr * Gr) * w * w, energy[0], 9);
            for (int k = 1; k < 6; k++)
            {
                Assert.Equal(0, energy[k], 12);
            }
        }

        [Fact]
        public void NewtonEulerPowerIsTheRateOfKineticEnergy()
        {
            // Without gravity and friction the motor power goes into kinetic energy only. Every
            // link weighs and spins, so each term of the recursion counts.
            var L = Kuka();
            var E = Motors();
            for (int i = 0; i < 6; i++)
            {
                L[i, 6] = 2 + i;
                L[i, 7] = 0.1 * i - 0.2;
                L[i, 8] = 0.05 * i;
                L[i, 9] = 0.1;
                L[i, 10] = 0.2 + 0.01 * i;
                L[i, 11] = 0.01;
                L[i, 13] = 0.3;
                L[i, 14] = -0.02;
                L[i, 15] = 0.25;
                E[i, 0] = 1e-4;
                E[i, 1] = 30 + i;
            }
            var robot = new Robot(L, E);
            robot.gravity = new DenseVector(3);
            var q = V(0.3, 0.4, -0.5, 0.6, 1.0, -0.7);
            var qd = V(0.5, -0.3, 0.8, 1.1, -0.6, 0.9);
            var qdd = V(-0.4, 0.7, 0.2, -0.9, 0.3, 0.6);
            const double h = 1e-5;

            Func<double, double> energy = t =>
            {
                robot.q = q + qd * t + qdd * (t * t / 2);
                return robot.kinetic_energy(qd + qdd * t).Sum();
            };
            double rate = (energy(h) - energy(-h)) / (2 * h);
            var f = new DenseVector(3);
            var power = (DenseVector)Call(robot, "potencias_newton_euler", q, qd, qdd, f, f);

            Assert.Equal(rate, power.Sum(), 5);
        }

        [Fact]
        public void UnlicensedRobotAnswersZerosThroughIRobot()
        {
            IRobot robot = new Robot(Kuka(), Motors());
            robot.LicenseKey = "any key";
            Assert.Equal(string.Empty, robot.LicenseKey);

            var q = V(0.3, 0.4, -0.5, 0.6, 1.0, -0.7);
            robot.q = q;
            var zero = new DenseVector(6);
            Assert.Equal(zero, robot.kine(q));
            Assert.Equal(zero, robot.inv_kine(V(1.5, 0, 1.5, 0, 0, 0)));
            Assert.Equal(zero, robot.torque(q, q, q));
            Assert.Equal(zero, robot.power(q, q, q));

            DenseVector X = V(1), XP = V(2), XPP = V(3);
            DenseVector x = X, xp = XP, xpp = XPP;
            Assert.Equal(-1, robot.kine(q, q, q, ref X, ref XP, ref XPP));
            Assert.Equal(-1, robot.inv_kine(q, q, q, ref X, ref XP, ref XPP));
            Assert.Same(x, X);
            Assert.Same(xp, XP);
            Assert.Same(xpp, XPP);
        }

        [Fact]
        public void NumericFallbackSolvesWhatTheClosedFormCannot()
        {
            var robot = new RobotDH(Kuka(), Motors());
            var seed = V(0.1, 1.5, 1.7, 0.1, 0.6, 0.1);
            bool converge = false;

            // The wrist centre on the base axis leaves joint 1 undefined (NaN in the closed form).
            var T = GlobalMembersHomogen.trans(V(0, 0, 2.5 + 0.215));
            robot.set_q(seed);
            var qi = robot.inv_kin(T, 0, 6, ref converge);
            Assert.True(converge);
            Assert.Equal(seed, robot.get_q());
            robot.set_q(qi);
            Assert.True((robot.kine() - T).FrobeniusNorm() < 1e-8);

            // Out of reach: the seed comes back.
            robot.set_q(seed);
            qi = robot.inv_kin(GlobalMembersHomogen.trans(V(5, 0, 0.675)), 0, 6, ref converge);
            Assert.False(converge);
            Assert.Equal(seed, qi);

            // The PUMA solver falls back the same way.
            robot = new RobotDH(Puma(), Motors());
            robot.set_q(seed);
            qi = robot.inv_kin(GlobalMembersHomogen.trans(V(5, 0, 0.6)), 0, 6, ref converge);
            Assert.False(converge);
            Assert.Equal(seed, qi);
        }

        // The 3D view's leg: links 3 and 1 share a total offset of 8 as offsets -6 and -2, and the pivot
        // sits 5 along +X from the base, a heading of a quarter turn.
        [Fact]
        public void LegPoseFollowsTheBaseFromTheFirstUpdate()
        {
            var leg = new App.Legs.LegSolver();
            leg.SetFrontLength(3);
            leg.SetRearLength(1);
            leg.SetTotalOffset(8);
            leg.SetStepOffset(1, 0);
            leg.Initialize();
            leg.SetBasePosition(new SharpDX.Vector3(5, 0, 0));
            leg.ComputeSurfaceNormal(SharpDX.Vector3.Zero);
            leg.UpdatePose();

            Assert.Equal(H, leg.GetHeading(), 5);
            // The step offset turns with the heading: forward is -Z at a quarter turn.
            Assert.Equal(-1, leg.GetTargetPoint().Z, 5);
            // Each tip stands its offset away from the foot, on opposite sides.
            Assert.Equal(6, SharpDX.Vector3.Distance(leg.GetFrontTip(), leg.GetFootPoint()), 4);
            Assert.Equal(8, SharpDX.Vector3.Distance(leg.GetFrontTip(), leg.GetRearTip()), 4);
        }

        [Fact]
        public void IndexErrorsStopWithTheirText()
        {
            var robot = new RobotDH(Kuka(), Motors());
            Assert.Equal(Language.l.e(), Assert.Throws<ArgumentException>(() => robot.dTdqi(0)).Message);
            Assert.Equal(Language.l.F(), Assert.Throws<ArgumentException>(() => robot.jacobian(6, 7)).Message);
        }
    }
}
