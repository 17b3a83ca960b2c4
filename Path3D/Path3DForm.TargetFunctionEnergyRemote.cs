using System;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra.Double;
using App.Text;
namespace Path3D
{
    public partial class Path3DForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Scores the candidate now held in IOptimization.b(); the result is the cost to minimise,
        /// and double.MaxValue marks a candidate that cannot be built or evaluated.
        /// </summary>
        public double TargetFunctionEnergyRemote()
        {
            int k;
            int iCoefficients;
            int i, j;
            double q;
            double v;
            DenseVector JointPos, XPos, XDiff, JointVel, JointAcc, Dummy;
            int ir, iOffset;
            double h;
            double PSum, PSum1;
            int il;
            int ic;
            k = 0;
            // Unpacks the optimizer vector in a fixed order, and k runs across every section, so
            // reordering any section here shifts every value read after it.
            for (iCoefficients = 1; iCoefficients <= spline.a(); iCoefficients++)
            {
                for (i = 0; i < spline.A(); i++)
                {
                    spline.c()[i].b()[iCoefficients] = IOptimization.b()[k];
                    k++;
                }
                // The per-axis values sit right after the spline.A() values of the same point, so
                // for each point the slice holds spline.A() entries and then the same number of
                // rotation entries.
                for (j = 0; j < spline.A(); k++, j++)
                {
                    // Only j = 0, 1 and 2 are stored, but k still steps once for every j, so those
                    // slots are used up even when spline.A() is above three.
                    switch (j)
                    {
                        case 0:
                            spline1D_ROT_X.b()[iCoefficients] = IOptimization.b()[k];
                            break;
                        case 1:
                            spline1D_ROT_Y.b()[iCoefficients] = IOptimization.b()[k];
                            break;
                        case 2:
                            spline1D_ROT_Z.b()[iCoefficients] = IOptimization.b()[k];
                            break;
                    }
                }
            }
            bool _override = false;
            var splineType = spline.B();
            // Smoothing distances, lead offsets, ramps and the global offset are only part of the
            // vector for these spline types; for any other type k stops after the point values.
            if (splineType == SiMoPoly.SplineTypes.CSP_C2 || splineType == SiMoPoly.SplineTypes.CSP_QUINTIC || splineType == SiMoPoly.SplineTypes.SINGULARITY_COMPENSATION)
            {
                // With m_Path set, each point adds up to six smoothing distances and six lead
                // offsets, and the ramps add two more values at the end.
                if (m_Path)
                {
                    for (iCoefficients = 1; iCoefficients <= spline.a(); iCoefficients++)
                    {
                        // spline.E() takes the same value as the first smoothing distance of this
                        // point, because it is read before k moves on.
                        spline.E()[iCoefficients] = IOptimization.b()[k];
                        for (j = 0; j < 6; j++)
                        {
                            m_PTP_SmoothingDistance[iCoefficients, j] = IOptimization.b()[k];
                            k++;
                            // With one shared smoothing distance only a single value is read per
                            // point, and that value is copied into all six columns of every point;
                            // the break stops further reads for this point.
                            if (m_PTP_OneSmoothingDistance)
                            {
                                for (i = 1; i <= spline.a(); i++)
                                {
                                    for (ir = 0; ir < 6; ir++)
                                        m_PTP_SmoothingDistance[i, ir] = m_PTP_SmoothingDistance[i, 0];
                                }
                                // Leaving the loop after the first column means later points still
                                // each read their own single value, which is then copied
                                // everywhere again, so the last point's value is the one that
                                // remains.
                                break;
                            }
                        }
                        for (iOffset = 0; iOffset < 6; iOffset++)
                        {
                            m_PTP_LeadOffset[iCoefficients, iOffset] = IOptimization.b()[k];
                            k++;
                            // Same single-value rule for lead offsets: one value per point, spread
                            // over all columns of every point.
                            if (m_PTP_OneLeadOffset)
                            {
                                for (i = 1; i <= spline.a(); i++)
                                {
                                    for (ir = 0; ir < 6; ir++)
                                        m_PTP_LeadOffset[i, ir] = m_PTP_LeadOffset[i, 0];
                                }

                                break;
                            }
                        }
                    }
                    m_StartRamp = IOptimization.b()[k];
                    k++;
                    m_StopRamp = IOptimization.b()[k];
                    k++;
                }
                // These spline.A() values are a shared offset, and they are subtracted from every
                // point below, so the optimizer is working relative to them.
                for (i = 0; i < spline.A(); i++)
                {
                    spline.b()[i] = IOptimization.b()[k];
                    k++;
                }
                // The subtraction has to run after every point has been written, or some points
                // would be shifted and others not.
                for (iCoefficients = 1; iCoefficients <= spline.a(); iCoefficients++)
                {
                    for (i = 0; i < spline.A(); i++)
                        spline.c()[i].b()[iCoefficients] -= spline.b()[i];
                }
                if (m_Path)
                {
                    // createDynamicMove builds the path itself, so _override skips the
                    // spline.Calculate() check below.
                    createDynamicMove(true);
                    _override = true;
                }
            }
            JointPos = new DenseVector(6);
            XPos = new DenseVector(6);
            XDiff = new DenseVector(6);
            JointVel = new DenseVector(6);
            JointAcc = new DenseVector(6);
            Dummy = new DenseVector(6);
            DenseVector static_JointPos = new DenseVector(6);
            int iConst = 10;
            // Samples run from 0 to 4000 in steps of iConst, which gives 401 evaluations, and each
            // one stands for iSamplesPerConst = 400 parts of the move time.
            int iSamplesPerConst = 4000 / iConst;
            double time = m_MoveTime;
            double iEnergy = 0.0;
            double iEnergyConst = 0.0;
            // If the base spline cannot be computed, the candidate gets double.MaxValue and the
            // evaluation ends there.
            if (_override || spline.Calculate() == 0)
            {
                // The parameter length is taken from the first curve's knot span, from the first
                // knot to the last one.
                m_ParameterLength = spline.c()[0].B()[spline.a()] - spline.c()[0].B()[1];
                // Joint 2 is seeded at 90 degrees (pi/2 rad) as the starting guess for the first
                // inverse kinematics call.
                static_JointPos[1] = 90.0 / 180.0 * Math.PI;
                int iLin;
                for (iCoefficients = 1; iCoefficients <= spline.a(); iCoefficients++)
                {
                    // All three rotation curves share the knot positions of the first position
                    // curve before the lead offsets shift them apart.
                    spline1D_ROT_X.B()[iCoefficients] = spline.c()[0].B()[iCoefficients];
                    spline1D_ROT_Y.B()[iCoefficients] = spline1D_ROT_X.B()[iCoefficients];
                    spline1D_ROT_Z.B()[iCoefficients] = spline1D_ROT_X.B()[iCoefficients];
                    for (i = 0; i < 3; i++)
                    {
                        spline.c()[i].B()[iCoefficients] = spline.c()[i].B()[iCoefficients] + m_PTP_LeadOffset[iCoefficients, i];
                        spline.c()[i].N()[iCoefficients] = m_PTP_SmoothingDistance[iCoefficients, i];
                    }
                    spline1D_ROT_X.B()[iCoefficients] = spline1D_ROT_X.B()[iCoefficients] + m_PTP_LeadOffset[iCoefficients, 3];
                    spline1D_ROT_Y.B()[iCoefficients] = spline1D_ROT_Y.B()[iCoefficients] + m_PTP_LeadOffset[iCoefficients, 4];
                    spline1D_ROT_Z.B()[iCoefficients] = spline1D_ROT_Z.B()[iCoefficients] + m_PTP_LeadOffset[iCoefficients, 5];

                    if (spline.B() == SiMoPoly.SplineTypes.CSP_C2 || m_PTP && spline_q[0].a() == SiMoPoly.SplineTypes.SINGULARITY_COMPENSATION)
                    {
                        spline1D_ROT_X.N()[iCoefficients] = m_PTP_SmoothingDistance[iCoefficients, 3];
                        spline1D_ROT_Y.N()[iCoefficients] = m_PTP_SmoothingDistance[iCoefficients, 4];
                        spline1D_ROT_Z.N()[iCoefficients] = m_PTP_SmoothingDistance[iCoefficients, 5];
                    }
                    else
                    {
                        // When the spline type is not used for per-axis smoothing, the end points
                        // keep spline.E() as it stands, while inner points are held to at least
                        // 1.0.
                        if (iCoefficients == 1 || iCoefficients == spline.a())
                            spline1D_ROT_X.N()[iCoefficients] = spline.E()[iCoefficients];
                        else
                            spline1D_ROT_X.N()[iCoefficients] = Math.Max(spline.E()[iCoefficients], 1.0);
                        spline1D_ROT_Y.N()[iCoefficients] = spline1D_ROT_X.N()[iCoefficients];
                        spline1D_ROT_Z.N()[iCoefficients] = spline1D_ROT_X.N()[iCoefficients];
                    }
                    if (m_PTP)
                    {
                        // In PTP mode with four or more points, the first and last points are left
                        // out, so joint index iLin is one lower than the point index.
                        iLin = iCoefficients;
                        if (spline.a() >= 4)
                        {
                            if (iCoefficients == 1)
                                continue;
                            if (iCoefficients == spline.a())
                                break;
                            iLin = iCoefficients - 1;
                        }
                        for (i = 0; i < 6; i++)
                        {
                            spline_q[i].B()[iLin] = spline.c()[0].B()[iCoefficients] - m_PTP_LeadOffset[iCoefficients, 0] + m_PTP_LeadOffset[iCoefficients, i];
                            // Knots of a joint curve must strictly increase; if they do not, the
                            // candidate is rejected with double.MaxValue. When iLin is 0 this
                            // reads index -1, so the B() array has to allow that index.
                            if (spline_q[i].B()[iLin] <= spline_q[i].B()[iLin - 1])
                            {
                                q = double.MaxValue;
                                return q;
                            }
                            if (spline.a() >= 4)
                            {
                                // With four or more points, the second and second-to-last points
                                // take their first-column smoothing distance for every joint.
                                if (iCoefficients == 2)
                                {
                                    if (i > 0)
                                        m_PTP_SmoothingDistance[iCoefficients, i] = m_PTP_SmoothingDistance[iCoefficients, 0];
                                }
                                if (iCoefficients == spline.a() - 1)
                                {
                                    if (i > 0)
                                        m_PTP_SmoothingDistance[iCoefficients, i] = m_PTP_SmoothingDistance[iCoefficients, 0];
                                }
                            }
                            spline_q[i].N()[iLin] = m_PTP_SmoothingDistance[iCoefficients, i];
                        }
                        JointPos[0] = spline.c()[0].b()[iCoefficients];
                        JointPos[1] = spline.c()[1].b()[iCoefficients];
                        JointPos[2] = spline.c()[2].b()[iCoefficients];
                        JointPos[3] = spline1D_ROT_X.b()[iCoefficients];
                        JointPos[4] = spline1D_ROT_Y.b()[iCoefficients];
                        JointPos[5] = spline1D_ROT_Z.b()[iCoefficients];
                        // The previous joint solution is used as the seed, so each point's inverse
                        // kinematics continues from the point before it.
                        robot.q = static_JointPos;
                        static_JointPos = robot.inv_kine(JointPos);
                        for (i = 0; i < 6; i++)
                            spline_q[i].b()[iLin] = static_JointPos[i];
                    }
                }

                // 1e30 is passed to all rotation curves for this type, and 0.0 otherwise; the B
                // and b calls below always pass zero.
                if (spline.B() == SiMoPoly.SplineTypes.SINGULARITY_COMPENSATION)
                {
                    spline1D_ROT_X.A(1e30);
                    spline1D_ROT_X.a(1e30);
                    spline1D_ROT_Y.A(1e30);
                    spline1D_ROT_Y.a(1e30);
                    spline1D_ROT_Z.A(1e30);
                    spline1D_ROT_Z.a(1e30);
                }
                else
                {
                    spline1D_ROT_X.A(0.0);
                    spline1D_ROT_X.a(0.0);
                    spline1D_ROT_Y.A(0.0);
                    spline1D_ROT_Y.a(0.0);
                    spline1D_ROT_Z.A(0.0);
                    spline1D_ROT_Z.a(0.0);
                }
                spline1D_ROT_X.B(0.0);
                spline1D_ROT_X.b(0.0);
                spline1D_ROT_Y.B(0.0);
                spline1D_ROT_Y.b(0.0);
                spline1D_ROT_Z.B(0.0);
                spline1D_ROT_Z.b(0.0);
                iLin = 0; 
                while(iLin < 3) 
                {
                    // Any position curve that fails to compute rejects the candidate.
                    if (spline.c()[iLin].Calculate() != 0)
                    {
                        q = double.MaxValue;
                        return q;
                    }
                    checked { ++iLin; }
                }

                if (spline1D_ROT_X.Calculate() != 0 || spline1D_ROT_Y.Calculate() != 0 || spline1D_ROT_Z.Calculate() != 0)
                {
                    q = double.MaxValue;
                    return q;
                }
                if (m_PTP)
                {
                    if (spline.a() >= 4)
                    {
                        // The joint-space segment starts at the first inner joint knot; the
                        // Cartesian state just before it, offset by spline.E()[2], gives the joint
                        // boundary values.
                        for (i = 0; i < 6; i++)
                            static_JointPos[i] = spline_q[i].b()[1];
                        // The Cartesian curves are evaluated at the second knot minus its
                        // smoothing distance to find the hand-over point into joint space.
                        spline.c()[0].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline.c()[1].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline.c()[2].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_X.D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_Y.D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_Z.D(spline.c()[0].B()[2] - spline.E()[2]);
                        JointPos[0] = spline.c()[0].H();
                        JointPos[1] = spline.c()[1].H();
                        JointPos[2] = spline.c()[2].H();
                        JointPos[3] = spline1D_ROT_X.H();
                        JointPos[4] = spline1D_ROT_Y.H();
                        JointPos[5] = spline1D_ROT_Z.H();
                        // The velocity is taken at the same hand-over point.
                        spline.c()[0].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline.c()[1].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline.c()[2].D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_X.D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_Y.D(spline.c()[0].B()[2] - spline.E()[2]);
                        spline1D_ROT_Z.D(spline.c()[0].B()[2] - spline.E()[2]);
                        JointVel[0] = spline.c()[0].h();
                        JointVel[1] = spline.c()[1].h();
                        JointVel[2] = spline.c()[2].h();
                        JointVel[3] = spline1D_ROT_X.h();
                        JointVel[4] = spline1D_ROT_Y.h();
                        JointVel[5] = spline1D_ROT_Z.h();
                        // Dummy and XDiff receive the joint velocity and acceleration at the
                        // hand-over, and these fill the boundary conditions of each joint curve.
                        robot.inv_kine(JointPos, JointVel, JointAcc, ref static_JointPos, ref Dummy, ref XDiff);
                        for (i = 0; i < 6; i++)
                        {
                            if (spline_q[i].a() == SiMoPoly.SplineTypes.SINGULARITY_COMPENSATION)
                            {
                                spline_q[i].A(Dummy[i]);
                            }
                            else
                            {
                                // For the other spline types an extra knot is placed one smoothing
                                // distance before knot 1, with the Cartesian end state as its
                                // value.
                                spline_q[i].B()[0] = spline_q[i].B()[1] - spline_q[i].N()[1];
                                spline_q[i].b()[0] = static_JointPos[i];
                                spline_q[i].n()[1].B(Dummy[i]);
                                spline_q[i].n()[1].C(XDiff[i]);
                                spline_q[i].n()[1].D(0.0);
                            }
                        }
                        for (i = 0; i < 6; i++)
                            static_JointPos[i] = spline_q[i].b()[spline_q[i].A()];
                        // The exit side mirrors the entry: second-to-last knot plus its smoothing
                        // distance.
                        spline.c()[0].D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        spline.c()[1].D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        spline.c()[2].D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        spline1D_ROT_X.D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        spline1D_ROT_Y.D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        spline1D_ROT_Z.D(spline.c()[0].B()[spline.a() - 1] + spline.E()[spline.a() - 1]);
                        JointPos[0] = spline.c()[0].H();
                        JointPos[1] = spline.c()[1].H();
                        JointPos[2] = spline.c()[2].H();
                        JointPos[3] = spline1D_ROT_X.H();
                        JointPos[4] = spline1D_ROT_Y.H();
                        JointPos[5] = spline1D_ROT_Z.H();
                        JointVel[0] = spline.c()[0].h();
                        JointVel[1] = spline.c()[1].h();
                        JointVel[2] = spline.c()[2].h();
                        JointVel[3] = spline1D_ROT_X.h();
                        JointVel[4] = spline1D_ROT_Y.h();
                        JointVel[5] = spline1D_ROT_Z.h();
                        robot.q = static_JointPos;
                        robot.inv_kine(JointPos, JointVel, JointAcc, ref static_JointPos, ref Dummy, ref XDiff);
                        for (i = 0; i < 6; i++)
                        {
                            if (spline_q[i].a() == SiMoPoly.SplineTypes.SINGULARITY_COMPENSATION)
                            {
                                spline_q[i].a(Dummy[i]);
                            }
                            else
                            {
                                // The matching extra knot goes one smoothing distance after the
                                // last joint knot.
                                spline_q[i].B()[spline_q[i].A() + 1] = spline_q[i].B()[spline_q[i].A()] + spline_q[i].N()[spline_q[i].A()];
                                spline_q[i].b()[spline_q[i].A() + 1] = static_JointPos[i];
                                spline_q[i].n()[spline_q[i].A()].b(Dummy[i]);
                                spline_q[i].n()[spline_q[i].A()].c(XDiff[i]);
                                spline_q[i].n()[spline_q[i].A()].d(0.0);
                            }
                        }
                    }
                    else
                    {
                        for (i = 0; i < 6; i++)
                        {
                            spline_q[i].A(0.0);
                            spline_q[i].B(0.0);
                            spline_q[i].a(0.0);
                            spline_q[i].b(0.0);
                        }
                    }
                    // -2.0 switches on automatic smoothing, which sizes each inner joint's
                    // smoothing from the change in slope across its knot.
                    if (m_FixedRangeOrientation == -2.0)
                    {
                        for (iCoefficients = 1; iCoefficients <= spline.a(); iCoefficients++)
                        {
                            iLin = iCoefficients;
                            if (spline.a() >= 4)
                            {
                                if (iCoefficients == 1)
                                    continue;
                                if (iCoefficients == spline.a())
                                    break;
                                iLin = iCoefficients - 1;
                            }
                            // Only knots with two neighbours on each side are resized, so the
                            // curve ends keep their set smoothing.
                            if (iLin > 2 && iLin < spline.a() - 2)
                            {
                                for (i = 0; i < 6; i++)
                                {
                                    // h scales with the inverse square of path speed; with
                                    // m_FixedRangeOrientation at -2 it is 0.2 / (L/T)^2.
                                    h = -0.1 * m_FixedRangeOrientation / (m_ParameterLength / time * (m_ParameterLength / time));
                                    spline_q[i].N()[iLin] = Math.Abs(1.0 * (spline_q[i].b()[iLin + 1] - spline_q[i].b()[iLin]) / (spline_q[i].B()[iLin + 1] - spline_q[i].B()[iLin]) - 1.0 * (spline_q[i].b()[iLin] - spline_q[i].b()[iLin - 1]) / (spline_q[i].B()[iLin] - spline_q[i].B()[iLin - 1]));
                                    spline_q[i].N()[iLin] = 1.0 * spline_q[i].N()[iLin] / h / 2.0;
                                    // A floor of 0.1 stops the smoothing from dropping to zero
                                    // where the slope does not change.
                                    spline_q[i].N()[iLin] = Math.Max(spline_q[i].N()[iLin], 0.1);
                                }
                            }
                        }
                    }
                    // A joint curve that fails to compute rejects the candidate, as the Cartesian
                    // ones do.
                    for (i = 0; i < 6; i++)
                        if (spline_q[i].Calculate() != 0)
                        {
                            q = double.MaxValue;
                            return q;
                        }
                }
                if (!m_PTP)
                {
                    // Outside PTP mode the joint seed is reset so that sampling starts from the
                    // same guess on every evaluation.
                    static_JointPos[1] = 90.0 / 180.0 * Math.PI;
                    robot.q = static_JointPos;
                }
                if (m_Energy)
                {
                    int iSamp = 0; 
                    while(iSamp <= 4000) 
                    {
                        // Samples outside the joint-space section (or every sample when not in PTP
                        // mode) come from the Cartesian curves; samples inside it come from the
                        // joint curves.
                        if (!m_PTP || (spline.a() >= 4 && (NormalizedPositions[iSamp] * m_ParameterLength < spline.c()[0].B()[2] - spline.c()[0].B()[1] - spline.E()[2] || NormalizedPositions[iSamp] * m_ParameterLength > spline.c()[0].B()[spline.a() - 1] - spline.c()[0].B()[1] + spline.E()[spline.a() - 1])))
                        {
                            spline.c()[0].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[1].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[2].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[0] = spline.c()[0].H();
                            JointPos[1] = spline.c()[1].H();
                            JointPos[2] = spline.c()[2].H();
                            spline1D_ROT_X.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[3] = spline1D_ROT_X.H();
                            spline1D_ROT_Y.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[4] = spline1D_ROT_Y.H();
                            spline1D_ROT_Z.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[5] = spline1D_ROT_Z.H();
                            // Chain rule: the path derivative is scaled by the speed along the
                            // path, where Velocities is normalised and turned into parameter units
                            // per second.
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            JointVel[0] = spline.c()[0].h() * v;
                            JointVel[1] = spline.c()[1].h() * v;
                            JointVel[2] = spline.c()[2].h() * v;
                            JointVel[3] = spline1D_ROT_X.h() * v;
                            JointVel[4] = spline1D_ROT_Y.h() * v;
                            JointVel[5] = spline1D_ROT_Z.h() * v;
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            // Acceleration is the second path derivative times the squared speed
                            // plus the first derivative times the path acceleration.
                            v *= v;
                            JointAcc[0] = spline.c()[0].I() * v;
                            JointAcc[1] = spline.c()[1].I() * v;
                            JointAcc[2] = spline.c()[2].I() * v;
                            JointAcc[3] = spline1D_ROT_X.I() * v;
                            JointAcc[4] = spline1D_ROT_Y.I() * v;
                            JointAcc[5] = spline1D_ROT_Z.I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            JointAcc[0] = JointAcc[0] + spline.c()[0].h() * v;
                            JointAcc[1] = JointAcc[1] + spline.c()[1].h() * v;
                            JointAcc[2] = JointAcc[2] + spline.c()[2].h() * v;
                            JointAcc[3] = JointAcc[3] + spline1D_ROT_X.h() * v;
                            JointAcc[4] = JointAcc[4] + spline1D_ROT_Y.h() * v;
                            JointAcc[5] = JointAcc[5] + spline1D_ROT_Z.h() * v;
                            robot.inv_kine(JointPos, JointVel, JointAcc, ref static_JointPos, ref Dummy, ref XDiff);
                        }
                        else
                        {
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].D(NormalizedPositions[iSamp] * m_ParameterLength);
                                static_JointPos[i] = spline_q[i].H();
                                Dummy[i] = spline_q[i].h() * v;
                            }
                            v *= v;
                            for (i = 0; i < 6; i++)
                                XDiff[i] = spline_q[i].I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            for (i = 0; i < 6; i++)
                                XDiff[i] = XDiff[i] + spline_q[i].h() * v;
                        }

                        // robot.power returns power per joint; the first dof entries are summed.
                        XPos = robot.power(static_JointPos, Dummy, XDiff);
                        PSum = 0.0 ;
                        for (iLin = 0; iLin < dof; iLin++)
                        {
                            v = XPos[iLin];
                            if (v > 0.0)
                            {
                                PSum = PSum + v;
                            }
                            else
                            {
                                // Negative joint power is weighted by m_NegativePowerRatios, so
                                // regenerated power only partly offsets the energy drawn.
                                PSum = PSum + v * m_NegativePowerRatios[iLin];
                            }
                        }
                        // Rectangle-rule sum: each evaluated sample covers time/400 seconds.
                        iEnergyConst = iEnergyConst + PSum * time / iSamplesPerConst;
                        iSamp += iConst;
                    }
                    q = iEnergyConst;
                }
                else
                {
                    q = 0.0;
                    int iSamp = 0;
                    while(iSamp <= 4000)
                    {
                        if (!m_PTP || (spline.a() >= 4 && (NormalizedPositions[iSamp] * m_ParameterLength < spline.c()[0].B()[2] - spline.c()[0].B()[1] - spline.E()[2] || NormalizedPositions[iSamp] * m_ParameterLength > spline.c()[0].B()[spline.a() - 1] - spline.c()[0].B()[1] + spline.E()[spline.a() - 1])))
                        {
                            spline.c()[0].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[1].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[2].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[0] = spline.c()[0].H();
                            JointPos[1] = spline.c()[1].H();
                            JointPos[2] = spline.c()[2].H();
                            spline1D_ROT_X.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[3] = spline1D_ROT_X.H();
                            spline1D_ROT_Y.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[4] = spline1D_ROT_Y.H();
                            spline1D_ROT_Z.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[5] = spline1D_ROT_Z.H();
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            JointVel[0] = spline.c()[0].h() * v;
                            JointVel[1] = spline.c()[1].h() * v;
                            JointVel[2] = spline.c()[2].h() * v;
                            JointVel[3] = spline1D_ROT_X.h() * v;
                            JointVel[4] = spline1D_ROT_Y.h() * v;
                            JointVel[5] = spline1D_ROT_Z.h() * v;
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            JointAcc[0] = 1.0 * spline.c()[0].I() * v;
                            JointAcc[1] = 1.0 * spline.c()[1].I() * v;
                            JointAcc[2] = 1.0 * spline.c()[2].I() * v;
                            JointAcc[3] = 1.0 * spline1D_ROT_X.I() * v;
                            JointAcc[4] = 1.0 * spline1D_ROT_Y.I() * v;
                            JointAcc[5] = 1.0 * spline1D_ROT_Z.I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            JointAcc[0] = JointAcc[0] + spline.c()[0].h() * v;
                            JointAcc[1] = JointAcc[1] + spline.c()[1].h() * v;
                            JointAcc[2] = JointAcc[2] + spline.c()[2].h() * v;
                            JointAcc[3] = JointAcc[3] + spline1D_ROT_X.h() * v;
                            JointAcc[4] = JointAcc[4] + spline1D_ROT_Y.h() * v;
                            JointAcc[5] = JointAcc[5] + spline1D_ROT_Z.h() * v;
                        }
                        else
                        {
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].D(NormalizedPositions[iSamp] * m_ParameterLength);
                                static_JointPos[i] = spline_q[i].H();
                                Dummy[i] = spline_q[i].h() * v;
                            }
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                XDiff[i] = spline_q[i].I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            for (i = 0; i < 6; i++)
                                XDiff[i] = XDiff[i] + spline_q[i].h() * v;
                            robot.kine(static_JointPos, Dummy, XDiff, ref JointPos, ref JointVel, ref JointAcc);
                        }
                        PSum = 0.0;
                        // The energy is directly calculated by moving along the trajectory. This approach leads to smoother paths but also allows u-turn onto the trajectory, so in such poins it might happen that joint torques can be harnessed for energy regeneration tus making the total energy smaller 
                        JointAcc[2] = JointAcc[2] + 9.81;
                        for (i = 0; i < dof; i++)
                        {
                            v = JointAcc[i] * JointVel[i];
                            PSum = PSum + v;
                        }
                        // Only positive total power is added, so braking never lowers the
                        // accumulated value in this mode.
                        if (PSum > 0.0)
                            iEnergy = iEnergy + PSum * time / iSamplesPerConst;
                        iSamp += iConst;
                    }
                    q = iEnergy;
                }
            }
            else
            {
                q = double.MaxValue;
            }
            // Only a new best candidate is sampled again and written to the display buffer.
            if (q < bestCost)
            {
                bestCost = q;
                // Buffer slot il steps from 1 up to 1999 and then wraps back to 1, so slot 0 is
                // never written here.
                if (m_DataBufferFillIndex >= 1999)
                    il = 1;
                else
                    il = m_DataBufferFillIndex + 1;
                // Every one of the 4001 samples is stored, not only every iConst-th one.
                for (int iSamp = 0; iSamp <= 4000; iSamp++)
                {
                    if (!m_PTP || (spline.a() >= 4 && (NormalizedPositions[iSamp] * m_ParameterLength < spline.c()[0].B()[2] - spline.c()[0].B()[1] - spline.E()[2] || NormalizedPositions[iSamp] * m_ParameterLength > spline.c()[0].B()[spline.a() - 1] - spline.c()[0].B()[1] + spline.E()[spline.a() - 1])))
                    {
                        spline.c()[0].D(NormalizedPositions[iSamp] * m_ParameterLength);
                        spline.c()[1].D(NormalizedPositions[iSamp] * m_ParameterLength);
                        spline.c()[2].D(NormalizedPositions[iSamp] * m_ParameterLength);
                        m_pointPairs[il, iSamp, 0] = System.Convert.ToSingle(spline.c()[0].H());
                        // Columns 0 and 1 both hold the x value, so the Cartesian data is in
                        // columns 1 to 6 and the joint angles are in columns 7 to 12.
                        m_pointPairs[il, iSamp, 1] = System.Convert.ToSingle(spline.c()[0].H());
                        m_pointPairs[il, iSamp, 2] = System.Convert.ToSingle(spline.c()[1].H());
                        m_pointPairs[il, iSamp, 3] = System.Convert.ToSingle(spline.c()[2].H());
                        spline1D_ROT_X.D(NormalizedPositions[iSamp] * m_ParameterLength);
                        m_pointPairs[il, iSamp, 4] = System.Convert.ToSingle(spline1D_ROT_X.H());
                        spline1D_ROT_Y.D(NormalizedPositions[iSamp] * m_ParameterLength);
                        m_pointPairs[il, iSamp, 5] = System.Convert.ToSingle(spline1D_ROT_Y.H());
                        spline1D_ROT_Z.D(NormalizedPositions[iSamp] * m_ParameterLength);
                        m_pointPairs[il, iSamp, 6] = System.Convert.ToSingle(spline1D_ROT_Z.H());
                        JointPos[0] = spline.c()[0].H();
                        JointPos[1] = spline.c()[1].H();
                        JointPos[2] = spline.c()[2].H();
                        JointPos[3] = spline1D_ROT_X.H();
                        JointPos[4] = spline1D_ROT_Y.H();
                        JointPos[5] = spline1D_ROT_Z.H();
                        static_JointPos = robot.inv_kine(JointPos);
                        for (i = 0; i < 6; i++)
                            m_pointPairs[il, iSamp, i + 7] = System.Convert.ToSingle(static_JointPos[i]);
                    }
                    else
                    {
                        for (i = 0; i < 6; i++)
                        {
                            spline_q[i].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            static_JointPos[i] = spline_q[i].H();
                        }
                        JointPos = robot.kine(static_JointPos);
                        m_pointPairs[il, iSamp, 0] = System.Convert.ToSingle(JointPos[0]);
                        m_pointPairs[il, iSamp, 1] = System.Convert.ToSingle(JointPos[0]);
                        m_pointPairs[il, iSamp, 2] = System.Convert.ToSingle(JointPos[1]);
                        m_pointPairs[il, iSamp, 3] = System.Convert.ToSingle(JointPos[2]);
                        m_pointPairs[il, iSamp, 4] = System.Convert.ToSingle(JointPos[3]);
                        m_pointPairs[il, iSamp, 5] = System.Convert.ToSingle(JointPos[4]);
                        m_pointPairs[il, iSamp, 6] = System.Convert.ToSingle(JointPos[5]);
                        for (i = 0; i < 6; i++)
                            m_pointPairs[il, iSamp, i + 7] = System.Convert.ToSingle(static_JointPos[i]);
                    }
                }
                if (m_Energy)
                {
                    int iSamp = 0;
                    while(iSamp <= 4000) //Energy
                    {
                        if (!m_PTP || (spline.a() >= 4 && (NormalizedPositions[iSamp] * m_ParameterLength < spline.c()[0].B()[2] - spline.c()[0].B()[1] - spline.E()[2] || NormalizedPositions[iSamp] * m_ParameterLength > spline.c()[0].B()[spline.a() - 1] - spline.c()[0].B()[1] + spline.E()[spline.a() - 1])))
                        {
                            spline.c()[0].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[1].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[2].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[0] = spline.c()[0].H();
                            JointPos[1] = spline.c()[1].H();
                            JointPos[2] = spline.c()[2].H();
                            spline1D_ROT_X.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[3] = spline1D_ROT_X.H();
                            spline1D_ROT_Y.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[4] = spline1D_ROT_Y.H();
                            spline1D_ROT_Z.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[5] = spline1D_ROT_Z.H();
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            JointVel[0] = spline.c()[0].h() * v;
                            JointVel[1] = spline.c()[1].h() * v;
                            JointVel[2] = spline.c()[2].h() * v;
                            JointVel[3] = spline1D_ROT_X.h() * v;
                            JointVel[4] = spline1D_ROT_Y.h() * v;
                            JointVel[5] = spline1D_ROT_Z.h() * v;
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            JointAcc[0] = 1.0 * spline.c()[0].I() * v;
                            JointAcc[1] = 1.0 * spline.c()[1].I() * v;
                            JointAcc[2] = 1.0 * spline.c()[2].I() * v;
                            JointAcc[3] = 1.0 * spline1D_ROT_X.I() * v;
                            JointAcc[4] = 1.0 * spline1D_ROT_Y.I() * v;
                            JointAcc[5] = 1.0 * spline1D_ROT_Z.I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            JointAcc[0] = JointAcc[0] + spline.c()[0].h() * v;
                            JointAcc[1] = JointAcc[1] + spline.c()[1].h() * v;
                            JointAcc[2] = JointAcc[2] + spline.c()[2].h() * v;
                            JointAcc[3] = JointAcc[3] + spline1D_ROT_X.h() * v;
                            JointAcc[4] = JointAcc[4] + spline1D_ROT_Y.h() * v;
                            JointAcc[5] = JointAcc[5] + spline1D_ROT_Z.h() * v;
                            robot.inv_kine(JointPos, JointVel, JointAcc, ref static_JointPos, ref Dummy, ref XDiff);
                        }
                        else
                        {
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].D(NormalizedPositions[iSamp] * m_ParameterLength);
                                static_JointPos[i] = spline_q[i].H();
                                Dummy[i] = spline_q[i].h() * v;
                            }
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                XDiff[i] = spline_q[i].I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            for (i = 0; i < 6; i++)
                                XDiff[i] = XDiff[i] + spline_q[i].h() * v;
                        }
                        XPos = robot.power(static_JointPos, Dummy, XDiff);
                        PSum = 0.0;
                        PSum1 = 0.0;
                        for (ic = 0; ic < dof; ic++)
                        {
                            if (XPos[ic] > 0.0)
                            {
                                PSum = PSum + XPos[ic];
                                // The power columns 7 to 12 overwrite the joint angles stored
                                // above, and each value is copied across the iConst samples it
                                // stands for, stopping at index 4000.
                                for (ir = iSamp; ir < iSamp + iConst && ir <= 4000; ir++)
                                    m_pointPairs[il, ir, ic + 7] = System.Convert.ToSingle(XPos[ic]);
                            }
                            else
                            {
                                PSum = PSum + XPos[ic] * m_NegativePowerRatios[ic];
                                for (ir = iSamp; ir < iSamp + iConst && ir <= 4000; ir++)
                                    m_pointPairs[il, ir, ic + 7] = System.Convert.ToSingle(XPos[ic] * m_NegativePowerRatios[ic]);
                            }
                            PSum1 = PSum1 + XPos[ic];
                        }
                        iEnergyConst = iEnergyConst + PSum * time / iSamplesPerConst;
                        for (ir = iSamp; ir < iSamp + iConst && ir <= 4000; ir++)
                            m_pointPairs[il, ir, 13] = System.Convert.ToSingle(PSum);
                        iSamp += iConst;
                    }
                }
                else
                {
                    int iSamp = 0;
                    while (iSamp <= 4000) //Power
                    {
                        if (!m_PTP || (spline.a() >= 4 && (NormalizedPositions[iSamp] * m_ParameterLength < spline.c()[0].B()[2] - spline.c()[0].B()[1] - spline.E()[2] || NormalizedPositions[iSamp] * m_ParameterLength > spline.c()[0].B()[spline.a() - 1] - spline.c()[0].B()[1] + spline.E()[spline.a() - 1])))
                        {
                            spline.c()[0].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[1].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            spline.c()[2].D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[0] = spline.c()[0].H();
                            JointPos[1] = spline.c()[1].H();
                            JointPos[2] = spline.c()[2].H();
                            spline1D_ROT_X.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[3] = spline1D_ROT_X.H();
                            spline1D_ROT_Y.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[4] = spline1D_ROT_Y.H();
                            spline1D_ROT_Z.D(NormalizedPositions[iSamp] * m_ParameterLength);
                            JointPos[5] = spline1D_ROT_Z.H();
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            JointVel[0] = spline.c()[0].h() * v;
                            JointVel[1] = spline.c()[1].h() * v;
                            JointVel[2] = spline.c()[2].h() * v;
                            JointVel[3] = spline1D_ROT_X.h() * v;
                            JointVel[4] = spline1D_ROT_Y.h() * v;
                            JointVel[5] = spline1D_ROT_Z.h() * v;
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            JointAcc[0] = 1.0 * spline.c()[0].I() * v;
                            JointAcc[1] = 1.0 * spline.c()[1].I() * v;
                            JointAcc[2] = 1.0 * spline.c()[2].I() * v;
                            JointAcc[3] = 1.0 * spline1D_ROT_X.I() * v;
                            JointAcc[4] = 1.0 * spline1D_ROT_Y.I() * v;
                            JointAcc[5] = 1.0 * spline1D_ROT_Z.I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            JointAcc[0] = JointAcc[0] + spline.c()[0].h() * v;
                            JointAcc[1] = JointAcc[1] + spline.c()[1].h() * v;
                            JointAcc[2] = JointAcc[2] + spline.c()[2].h() * v;
                            JointAcc[3] = JointAcc[3] + spline1D_ROT_X.h() * v;
                            JointAcc[4] = JointAcc[4] + spline1D_ROT_Y.h() * v;
                            JointAcc[5] = JointAcc[5] + spline1D_ROT_Z.h() * v;
                        }
                        else
                        {
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            for (i = 0; i < 6; i++)
                            {
                                spline_q[i].D(NormalizedPositions[iSamp] * m_ParameterLength);
                                static_JointPos[i] = spline_q[i].H();
                                Dummy[i] = spline_q[i].h() * v;
                            }
                            v = Velocities[iSamp] * m_ParameterLength / time;
                            v *= v;
                            for (i = 0; i < 6; i++)
                                XDiff[i] = spline_q[i].I() * v;
                            v = AccelerationProfile[iSamp] * m_ParameterLength / (time * time);
                            for (i = 0; i < 6; i++)
                                XDiff[i] = XDiff[i] + spline_q[i].h() * v;
                            robot.kine(static_JointPos, Dummy, XDiff, ref JointPos, ref JointVel, ref JointAcc);
                        }
                        PSum = 0.0;
                        // The energy is directly calculated by moving along the trajectory. This approach leads to smoother paths but also allows u-turn onto the trajectory, so in such poins it might happen that joint torques can be harnessed for energy regeneration tus making the total energy smaller 
                        JointAcc[2] = JointAcc[2] + 9.81;
                        for (i = 0; i < dof; i++)
                        {
                            v = JointAcc[i] * JointVel[i];
                            PSum = PSum + v;
                        }
                        if (PSum > 0.0)
                            iEnergy = iEnergy + PSum * time / iSamplesPerConst;
                        for (ir = iSamp; ir < iSamp + iConst && ir <= 4000; ir++)
                            m_pointPairs[il, ir, 13] = System.Convert.ToSingle(PSum);
                        iSamp += iConst;
                    }
                } // If m_Energy 
                // The fill index is only moved on after the whole slot is written, so a reader
                // that uses it never sees a half-filled slot.
                m_DataBufferFillIndex = il;
            }
            evaluationCount++;
            // The title is only refreshed every tenth evaluation to keep down the cost of UI
            // updates.
            if (evaluationCount % 10 == 0)
            {
                if (m_Energy)
                {
                    SetText(StringTable.StringEntry091() + bestCost.ToString() + StringTable.StringEntry092() + evaluationCount.ToString() + StringTable.StringEntry102() + q.ToString() + StringTable.StringEntry103());
                }
                else if( m_PTP ) {
                    SetText(StringTable.StringEntry093() + bestCost.ToString() + StringTable.StringEntry092() + evaluationCount.ToString() + StringTable.StringEntry102() + q.ToString() + StringTable.StringEntry103());
                } else {
                    SetText(StringTable.StringEntry094() + bestCost.ToString() + StringTable.StringEntry095() + evaluationCount.ToString() + StringTable.StringEntry102() + q.ToString());
                }
            }

            // In manual mode, IOptimization.B(1) is called after every evaluation.
            if (m_OptimizationStatus == OptimizationStatus.Manual)
                IOptimization.B(1);
            

            return q;
        }

    }
}
