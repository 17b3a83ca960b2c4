/*
 * Loads a robot cam plan from XML into the form's plot buffer and derives dynamics from it.
 * FileLoad2D reads the main file plus up to five sibling files, one per axis, into a per-sample
 * table of position, velocity and acceleration. It then runs the robot model's kinematics in the
 * direction the file suffix chooses, computes joint torques, per-axis power and energy, and writes
 * all of it into plane 0 of m_pointPairs. The check boxes, the tangent grid, robot,
 * b_IsParallelRobot, Robot_OffsetPivot and m_NegativePowerRatios all steer that computation, so
 * they must be set before the call. Afterwards the charts are refreshed and the energy figure is
 * shown through SetText.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Path3D
{
    public partial class Path3DForm
    {
        /// <summary>
        /// Set to Robotic by FileLoad2D before the application check, so it changes even when that
        /// check throws.
        /// </summary>
        public OptimizationCategory m_OptiCategory;

        public System.Windows.Forms.CheckBox checkBoxPath;
        public System.Windows.Forms.DataGridView dataGridViewRamps;
        public System.Windows.Forms.CheckBox checkBoxGA;
        public System.Windows.Forms.CheckBox checkBoxProgress;
        public System.Windows.Forms.CheckBox checkBoxEnergy;
        public System.Windows.Forms.DataGridView dataGridViewTangents;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnD;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnE2;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnF2;
        public GraphsForm Graphs;
        /// <summary>
        /// FileLoad2D writes only plane 0. Columns 0 and 1 both hold axis 0 position, 2 to 6 hold
        /// axes 1 to 5, 7 to 12 hold the per-axis chart value chosen by the check boxes, 13 holds
        /// power or energy, 14 to 19 joint torque and 20 to 25 joint velocity, with one row per
        /// sample from 0 to DIMPOINTS.
        /// </summary>
        public float[, ,] m_pointPairs;
        public OptimizationStatus m_OptimizationStatus;

        /// <summary>
        /// Move duration read from MOVING_TIME; divided by DIMPOINTS it gives the time step used to
        /// integrate power into energy.
        /// </summary>
        public double m_MoveTime;
        public bool m_Energy;
        public bool m_Path;
        public bool m_ShowAccel;
        /// <summary>
        /// Robot model used for kinematics and dynamics; it must be assigned before FileLoad2D
        /// runs.
        /// </summary>
        public SiMoRob.IRobot robot;
        /// <summary>
        /// Chooses whether robot is cast to ParallelRobot for torque_and_forces or to SerialRobot
        /// for kinetic_energy; a value that does not match the robot's type makes the cast throw.
        /// </summary>
        public bool b_IsParallelRobot;
        public string RobotCamFileName;
        /// <summary>
        /// Only compared with zero: when zero, serial-robot axis 0 can be dropped from the energy
        /// sums and axes 3 and 4 are blanked in the torque and joint charts.
        /// </summary>
        public float Robot_OffsetPivot;
        /// <summary>
        /// One factor per axis applied to negative power: 1 counts braking power at full weight and
        /// 0 ignores it. Must hold at least six entries.
        /// </summary>
        public double[] m_NegativePowerRatios;

        public void FileLoad2D(string FileName)
        {
            // Per-sample table where column 0 is unused and axis a occupies columns 3a+1, 3a+2 and
            // 3a+3 for position, velocity and acceleration, so axis 5 ends at column 18.
            double[,] values = new double[GlobalMembersPath3DForm.DIMPOINTS + 1, 19];
            // The suffix picks both the sibling file naming used below and the direction of the
            // kinematics: "_a.xml" data is treated as poses and run through inv_kine,
            // otherwise as joint values and run through kine.
            bool holdsPoses = FileName.EndsWith("_a.xml");
            string siblingFileName;
            System.Data.DataSet dataSet = new System.Data.DataSet();
            dataSet.ReadXml(FileName);
            m_OptiCategory = OptimizationCategory.Robotic;
            m_Path = checkBoxPath.Checked;
            m_ShowAccel = checkBoxGA.Checked;
            m_Energy = checkBoxEnergy.Checked;
            // The progress box doubles as the switch that shows accumulated or kinetic input
            // energy instead of instantaneous power.
            bool showInputEnergy = checkBoxProgress.Checked;

            double InputEnergy = 0;
            // Any other application value skips all loading and throws SystemException; a missing
            // table or row throws before the comparison is reached.
            if (dataSet.Tables["CAMPlan"].Rows[0]["APPLICATION"].ToString() == "Annin_11_bal")
            {
                // Clears columns 0 to 13 of every sample so positions and chart values from an
                // earlier load do not survive; columns 14 to 25 are rewritten for each sample in
                // the second pass.
                for (int sample = 0; sample < GlobalMembersPath3DForm.DIMPOINTS + 1; sample++)
                {
                    m_pointPairs[0, sample, 0] = 0;
                    m_pointPairs[0, sample, 1] = 0;
                    m_pointPairs[0, sample, 2] = 0;
                    m_pointPairs[0, sample, 3] = 0;
                    m_pointPairs[0, sample, 4] = 0;
                    m_pointPairs[0, sample, 5] = 0;
                    m_pointPairs[0, sample, 6] = 0;
                    m_pointPairs[0, sample, 7] = 0;
                    m_pointPairs[0, sample, 8] = 0;
                    m_pointPairs[0, sample, 9] = 0;
                    m_pointPairs[0, sample, 10] = 0;
                    m_pointPairs[0, sample, 11] = 0;
                    m_pointPairs[0, sample, 12] = 0;
                    m_pointPairs[0, sample, 13] = 0;
                }
                // XmlConvert parses in XML schema format, so the header value needs a dot as its
                // decimal separator whatever the system culture.
                m_MoveTime = XmlConvert.ToDouble(dataSet.Tables["CAMHeader"].Rows[0]["MOVING_TIME"].ToString());
                dataGridViewRamps[0, 0].Value = m_MoveTime;

                int sampleIndex;
                DenseVector pose = new DenseVector(6);
                DenseVector poseVelocity = new DenseVector(6);
                DenseVector poseAcceleration = new DenseVector(6);
                DenseVector joints = new DenseVector(6);
                DenseVector jointVelocity = new DenseVector(6);
                DenseVector jointAcceleration = new DenseVector(6);
                DenseVector torque = new DenseVector(6);
                DenseVector jointEnergy = new DenseVector(6);

                // Axis 0 reuses the data set of the main file, while each further axis comes from
                // its own sibling file. A sibling that cannot be read is skipped, and that axis
                // stays at zero in values.
                for (int axis = 0; axis < 6; axis++)
                {
                    if (holdsPoses)
                    {
                        try
                        {
                            switch (axis)
                            {
                                case 0:
                                    break;
                                case 1:
                                    // For example, robot_a.xml leads to robot_q2.xml through
                                    // robot_q6.xml for axes 1 to 5.
                                    siblingFileName = FileName.Replace("_a.xml", "_q2.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 2:
                                    siblingFileName = FileName.Replace("_a.xml", "_q3.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 3:
                                    siblingFileName = FileName.Replace("_a.xml", "_q4.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 4:
                                    siblingFileName = FileName.Replace("_a.xml", "_q5.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 5:
                                    siblingFileName = FileName.Replace("_a.xml", "_q6.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                default:
                                    continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        try
                        {
                            switch (axis)
                            {
                                case 0:
                                    break;
                                case 1:
                                    // For example, robot_camsource.xml leads to robot_quat_1.xml
                                    // through robot_quat_5.xml; here the sibling files are
                                    // numbered from 1, but from 2 in the pose branch.
                                    siblingFileName = FileName.Replace("_camsource.xml", "_quat_1.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 2:
                                    siblingFileName = FileName.Replace("_camsource.xml", "_quat_2.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 3:
                                    siblingFileName = FileName.Replace("_camsource.xml", "_quat_3.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 4:
                                    siblingFileName = FileName.Replace("_camsource.xml", "_quat_4.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                case 5:
                                    siblingFileName = FileName.Replace("_camsource.xml", "_quat_5.xml");
                                    dataSet = new System.Data.DataSet();
                                    dataSet.ReadXml(siblingFileName);
                                    break;
                                default:
                                    continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    // The row number and the sample slot are separate: TimeAngle picks the slot,
                    // so rows may come in any order and a repeated TimeAngle overwrites the
                    // earlier row. A missing row, an unparsable field or a TimeAngle outside 0 to
                    // DIMPOINTS throws, and only that row is lost.
                    for (int sample = 0; sample < GlobalMembersPath3DForm.DIMPOINTS + 1; sample++)
                    {
                        try
                        {
                            Int16 status = XmlConvert.ToInt16(dataSet.Tables["CAMLawPath"].Rows[sample]["CAM_status"].ToString());
                            sampleIndex = XmlConvert.ToInt16(dataSet.Tables["CAMLawPath"].Rows[sample]["TimeAngle"].ToString());
                            // Only rows with CAM_status 0 carry data; other rows leave their slot
                            // as it was.
                            if (status == 0)
                            {
                                if (axis == 0)
                                {
                                    if (holdsPoses)
                                    {
                                        // In pose mode, axis 0 position fills both plot columns 0
                                        // and 1, the same pair the kine branch fills later for
                                        // joint files.
                                        m_pointPairs[0, sampleIndex, 0] = XmlConvert.ToSingle(dataSet.Tables["CAMLawPath"].Rows[sample]["Data0"].ToString());
                                        m_pointPairs[0, sampleIndex, 1] = XmlConvert.ToSingle(dataSet.Tables["CAMLawPath"].Rows[sample]["Data0"].ToString());
                                    }
                                    values[sampleIndex, 1] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data0"].ToString());
                                    values[sampleIndex, 2] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data1"].ToString());
                                    values[sampleIndex, 3] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data2"].ToString());
                                }
                                else
                                {
                                    if (holdsPoses)
                                    {
                                        m_pointPairs[0, sampleIndex, axis + 1] = XmlConvert.ToSingle(dataSet.Tables["CAMLawPath"].Rows[sample]["Data0"].ToString());
                                    }
                                    // The same column formula applied to axis 0 would give columns
                                    // 1 to 3; axis 1 lands in 4 to 6 and axis 5 in 16 to 18.
                                    values[sampleIndex, axis * 3 + 1] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data0"].ToString());
                                    values[sampleIndex, axis * 3 + 2] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data1"].ToString());
                                    values[sampleIndex, axis * 3 + 3] = XmlConvert.ToDouble(dataSet.Tables["CAMLawPath"].Rows[sample]["Data2"].ToString());
                                }
                            }
                            // The first three pose coordinates are shifted by the first row of the
                            // tangent grid, in both the plot and the table. This runs whatever the
                            // row's status, and column 0 keeps the unshifted axis 0 value.
                            if (holdsPoses && axis < 3)
                            {
                                m_pointPairs[0, sampleIndex, axis + 1] -= Convert.ToSingle(dataGridViewTangents[axis, 0].Value);
                                values[sampleIndex, axis * 3 + 1] -= Convert.ToDouble(dataGridViewTangents[axis, 0].Value);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // With both boxes checked, serial robots switch from per-sample kinetic energy to
                // energy integrated from power, which is the mode the parallel branch always uses.
                bool bShowTotalEnergy = m_ShowAccel & showInputEnergy;
                // Second pass: for each sample, fill the kinematic vectors, complete them through
                // the robot model, then compute torque, power and energy.
                for (int sample = 0; sample < GlobalMembersPath3DForm.DIMPOINTS + 1; sample++)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (holdsPoses)
                        {
                            try
                            {
                                pose[i] = values[sample, i * 3 + 1];
                                poseVelocity[i] = values[sample, i * 3 + 2];
                                poseAcceleration[i] = values[sample, i * 3 + 3];
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            try
                            {
                                joints[i] = values[sample, i * 3 + 1];
                                jointVelocity[i] = values[sample, i * 3 + 2];
                                jointAcceleration[i] = values[sample, i * 3 + 3];
                            }
                            catch (Exception) { }
                        }
                    }
                    if (holdsPoses)
                    {
                        // pose, poseVelocity and poseAcceleration are reused across samples, so a
                        // value that failed to load carries over from the previous sample.
                        this.robot.inv_kine(pose, poseVelocity, poseAcceleration, ref joints, ref jointVelocity, ref jointAcceleration);
                    }
                    else
                    {
                        // Joint files supply joint values, so forward kinematics produces the pose
                        // that is plotted in columns 0 to 6.
                        this.robot.kine(joints, jointVelocity, jointAcceleration, ref pose, ref poseVelocity, ref poseAcceleration);
                        for (int i = 0; i < 6; i++)
                        {
                            if (i == 0)
                            {
                                m_pointPairs[0, sample, 0] = (float)pose[0];
                                m_pointPairs[0, sample, 1] = (float)pose[0];
                            }
                            else
                                m_pointPairs[0, sample, i + 1] = (float)pose[i];
                        }
                    }
                    // Parallel robots always integrate energy; serial robots do so only when
                    // bShowTotalEnergy is set.
                    if (this.b_IsParallelRobot)
                    {
                        DenseVector forceIn = new DenseVector(3); DenseVector torqueIn = new DenseVector(3);
                        DenseVector forceOut1 = new DenseVector(3); DenseVector forceOut2 = new DenseVector(3);
                        DenseVector forceOut3 = new DenseVector(3); DenseVector forceOut4 = new DenseVector(3);
                        DenseVector forceOut5 = new DenseVector(3);
                        // The parallel branch uses only the returned force vector. forceIn and torqueIn are
                        // passed in as zero vectors.
                        torque = ((SiMoRob.ParallelRobot.ParallelRobot)this.robot).torque_and_forces(joints, jointVelocity, jointAcceleration,
                            forceIn, torqueIn, ref forceOut1, ref forceOut2, ref forceOut3, ref forceOut4, ref forceOut5);
                    }
                    else
                    {
                        torque = this.robot.torque(joints, jointVelocity, jointAcceleration);
                        if (!bShowTotalEnergy)
                        {
                            // With this combination, axis 0 is excluded from kinetic energy here
                            // and from power below, and the status text calls the result potential
                            // input energy.
                            if (showInputEnergy && m_Energy && this.Robot_OffsetPivot == 0)
                            {
                                // A copy, so only the kinetic energy sees axis 0 at rest.
                                var kineticJointVelocity = (DenseVector)jointVelocity.Clone();
                                kineticJointVelocity[0] = 0;
                                jointEnergy = ((SiMoRob.SerialRobot.SerialRobot)this.robot).kinetic_energy(kineticJointVelocity);
                            }
                            else
                                jointEnergy = ((SiMoRob.SerialRobot.SerialRobot)this.robot).kinetic_energy(jointVelocity);
                        }
                        // Outside total-energy mode, InputEnergy is reset at each sample to the
                        // summed kinetic energy, so after the loop it holds the last sample's
                        // value and not a total.
                        if (!bShowTotalEnergy)
                        {
                            InputEnergy = 0;
                            for (int i = 0; i < 6; i++)
                            {
                                InputEnergy += jointEnergy[i];
                            }
                        }

                    }
                    // weightedPower is the net power of this sample after each negative axis power
                    // is scaled by its ratio.
                    double weightedPower = 0;
                    var Power = new DenseVector(6);
                    for (int i = 0; i < 6; i++)
                    {
                        if (this.b_IsParallelRobot)
                            Power[i] = torque[i] * jointVelocity[i];
                        else
                        {
                            if (showInputEnergy && m_Energy && this.Robot_OffsetPivot == 0 && i == 0)
                            {
                                Power[i] = 0;
                            }
                            else
                                Power[i] = torque[i] * jointVelocity[i];
                        }
                        // Worked example: axis powers of 40 and -20 with a ratio of 0.5 give a
                        // weightedPower of 40 - 10 = 30. With m_MoveTime 2 and DIMPOINTS 200, each
                        // sample spans 0.01, so jointEnergy rises by 0.4 and falls by 0.1 for
                        // those two axes.
                        if (Power[i] >= 0)
                        {
                            weightedPower += Power[i];
                            if (this.b_IsParallelRobot | bShowTotalEnergy)
                            {
                                // jointEnergy is not reset between samples in this mode, so it
                                // holds a running per-axis sum over the whole move.
                                jointEnergy[i] += Power[i] * m_MoveTime / GlobalMembersPath3DForm.DIMPOINTS;
                            }
                        }
                        else
                        {
                            weightedPower += Power[i] * this.m_NegativePowerRatios[i];
                            if (this.b_IsParallelRobot | bShowTotalEnergy)
                            {
                                jointEnergy[i] += Power[i] * this.m_NegativePowerRatios[i] * m_MoveTime / GlobalMembersPath3DForm.DIMPOINTS;
                            }

                        }


                        try
                        {
                            // Torque and velocity columns are written in every mode, whatever
                            // value the chart column shows.
                            m_pointPairs[0, sample, i + 14] = Convert.ToSingle(torque[i]);
                            if (Robot_OffsetPivot == 0 && i == 0)
                                m_pointPairs[0, sample, i + 20] = Convert.ToSingle(jointVelocity[i]);
                            else
                                m_pointPairs[0, sample, i + 20] = Convert.ToSingle(jointVelocity[i]);
                            // Column i+7 takes one value per axis, chosen by the first matching
                            // check box in the order path, acceleration, velocity, energy, and
                            // otherwise joint position.
                            if (this.b_IsParallelRobot)
                            {
                                if (m_Path)
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(torque[i]);
                                }
                                else if (m_ShowAccel)
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointAcceleration[i]);
                                }
                                else if (m_Energy && !showInputEnergy)
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointVelocity[i]);
                                }
                                else if (showInputEnergy)
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointEnergy[i]);
                                }
                                else
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(joints[i]);
                                }
                                // Magnitudes below 1e-10 are stored as exactly zero.
                                m_pointPairs[0, sample, i + 7] = Math.Abs(m_pointPairs[0, sample, i + 7]) < 0.0000000001 ? 0 : m_pointPairs[0, sample, i + 7];
                            }
                            else
                            {
                                // The serial order is the same, except that acceleration is shown
                                // only while showInputEnergy is off, so with both boxes checked
                                // the accumulated jointEnergy is shown. When Robot_OffsetPivot is
                                // zero, axes 3 and 4 plot as zero for torque and joint position.
                                if (m_Path)
                                {
                                    if (Robot_OffsetPivot == 0 && (i == 3 || i == 4))
                                        m_pointPairs[0, sample, i + 7] = 0;
                                    else
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(torque[i]);
                                }
                                else if (m_ShowAccel && !showInputEnergy)
                                {// acceleration is already in rad/s2 for rotation or m/s2 
                                    if (Robot_OffsetPivot == 0 && i == 0)
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointAcceleration[i]);
                                    else
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointAcceleration[i]);
                                }
                                else if (m_Energy && !showInputEnergy)
                                {
                                    if (Robot_OffsetPivot == 0 && i == 0)
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointVelocity[i]);
                                    else
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointVelocity[i]);
                                }
                                else if (showInputEnergy)
                                {
                                    m_pointPairs[0, sample, i + 7] = Convert.ToSingle(jointEnergy[i]);
                                }
                                else
                                {
                                    if (Robot_OffsetPivot == 0 && (i == 3 || i == 4))
                                        m_pointPairs[0, sample, i + 7] = 0;
                                    else
                                        m_pointPairs[0, sample, i + 7] = Convert.ToSingle(joints[i]);
                                }
                                m_pointPairs[0, sample, i + 7] = Math.Abs(m_pointPairs[0, sample, i + 7]) < 0.0000000001 ? 0 : m_pointPairs[0, sample, i + 7];
                            }

                        }
                        catch (Exception)
                        {

                        }
                    }
                    // In integrated mode, this sample's net weighted power times the time step is
                    // added; for example, 30 over 0.01 adds 0.3 to InputEnergy.
                    if (this.b_IsParallelRobot | bShowTotalEnergy)
                        InputEnergy += weightedPower * m_MoveTime / GlobalMembersPath3DForm.DIMPOINTS;
                    // Column 13 holds the running or kinetic energy when showInputEnergy is set,
                    // and otherwise the instantaneous weighted power.
                    if (showInputEnergy)
                        m_pointPairs[0, sample, 0 + 13] = Convert.ToSingle(InputEnergy);
                    else
                        m_pointPairs[0, sample, 0 + 13] = Convert.ToSingle(weightedPower);
                }
                // Bookkeeping and the chart refresh follow the whole pass, so updateCharts reads
                // the finished m_pointPairs.
                this.RobotCamFileName = FileName;
                this.m_OptimizationStatus = OptimizationStatus.Manual;
                Graphs.updateCharts(showInputEnergy);
                // The text shows InputEnergy as the last sample left it: an integrated total in
                // parallel or total-energy mode, and otherwise that sample's kinetic energy.
                if (this.b_IsParallelRobot)
                    SetText("Input Energy: " + InputEnergy.ToString() + "J");
                else
                {
                    if (showInputEnergy && m_Energy && this.Robot_OffsetPivot == 0)
                        SetText("Potential Input Energy: " + InputEnergy.ToString() + "J");
                    else
                        SetText("Input Energy: " + InputEnergy.ToString() + "J");

                }
            }
            else
                throw new System.SystemException();
        }
    }
}
