using System;
using System.Data;
using System.IO;
using System.Threading;
using App.Text;
using LanvaNor;
using Xunit;

namespace Path3D.Tests
{
    /// <summary>
    /// LanvaNormizer's documents, CAM plans, robot configuration and licence keys, and the drive
    /// stand-in, through the members its menus call once a file has been chosen.
    /// </summary>
    [Collection("UI")]
    public class FilesTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, named with a fresh GUID, so
        /// runs that overlap or repeat never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "Path3D.FilesTests." + Guid.NewGuid().ToString("N"));

        public FilesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Deleted recursively because the tests leave plans and a CAM_Path subfolder in it.
            Directory.Delete(folder, true);
        }

        static string Example(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binary's folder until a parent holds "examples". If none does,
            // GetDirectoryName ends at null and Path.Combine throws, so the loop cannot spin
            // forever.
            while (!Directory.Exists(Path.Combine(dir, "examples")))
            {
                // A trailing '/' is trimmed so that each pass climbs a level instead of only
                // dropping the separator.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, "examples", name);
        }

        [Fact]
        public void SaveNewOpenGivesBackTheDocument()
        {
            using (var doc = new LanvaNormizer())
            {
                Path3DForm form = doc.Path3DDialog;
                doc.FileNewCAM();
                // Two rows join the one the grid already has; the reload expects three.
                form.dataGridViewBasePoints.Rows.Add(2);
                // Cells get doubles and strings alike; after the reload both come back as strings,
                // 40.0 as "40".
                form.dataGridViewBasePoints[0, 0].Value = 0.0;
                form.dataGridViewBasePoints[1, 0].Value = "12.5";
                form.dataGridViewBasePoints[0, 1].Value = 40.0;
                form.dataGridViewBasePoints[22, 1].Value = "-3";
                form.dataGridViewRamps[0, 0].Value = 1.5;
                form.dataGridViewTangents[2, 1].Value = "7";
                form.comboBoxSplineType.SelectedIndex = 1;
                form.comboBoxMoveType.SelectedIndex = 3;
                form.comboBoxSmoothGrade.SelectedIndex = 2;
                form.checkBoxGA.Checked = true;
                form.checkBoxPath.Checked = true;
                form.textBoxDeltaRange.Text = "0.25";
                string file = Path.Combine(folder, "doc.xml");
                doc.FileWrite(file);

                // A new robotic document lies between the write and the open, so every value
                // checked afterwards has to come from the file.
                doc.FileNewRobotic();
                Assert.Equal(1, form.dataGridViewBasePoints.Rows.Count);
                Assert.Null(form.dataGridViewRamps[0, 0].Value);
                Assert.Equal(0, form.comboBoxMoveType.SelectedIndex);
                Assert.False(form.checkBoxGA.Checked);
                Assert.Equal("CAM0", form.Text);
                Assert.True(form.IsRobotic());

                // Marked dirty so that the false read after the open shows the open clears it.
                form.DirtyBit = true;
                doc.FileOpenWithFileName(file);
                Assert.Equal(OptimizationCategory.CAM, form.m_OptiCategory);
                Assert.Equal(3, form.dataGridViewBasePoints.Rows.Count);
                Assert.Equal("12.5", form.dataGridViewBasePoints[1, 0].Value);
                Assert.Equal("40", form.dataGridViewBasePoints[0, 1].Value);
                Assert.Equal("-3", form.dataGridViewBasePoints[22, 1].Value);
                // An empty cell comes back as null, which the code reads as 0.
                Assert.Null(form.dataGridViewBasePoints[1, 1].Value);
                Assert.Equal("1.5", form.dataGridViewRamps[0, 0].Value);
                Assert.Equal("7", form.dataGridViewTangents[2, 1].Value);
                // The code compares the selected item with the table's own instance.
                Assert.Same(StringTable.StringEntry197(), form.comboBoxSplineType.SelectedItem);
                Assert.Equal(3, form.comboBoxMoveType.SelectedIndex);
                Assert.Equal(2, form.comboBoxSmoothGrade.SelectedIndex);
                Assert.True(form.checkBoxGA.Checked && form.checkBoxPath.Checked && !form.checkBoxEnergy.Checked);
                Assert.Equal("0.25", form.textBoxDeltaRange.Text);
                Assert.Equal(file, form.Text);
                Assert.False(form.DirtyBit);
                // The CAM layout: the CAM button shown, the manual one hidden.
                Assert.False(form.ButtonAction1.Visible);
            }
        }

        [Fact]
        public void CamExportIsReadBackByFileLoad2D()
        {
            using (var doc = new LanvaNormizer())
            {
                Path3DForm form = doc.Path3DDialog;
                doc.FileOpenWithFileName(Example("cam_document.xml"));
                form.ButtonCAM_Click(null, EventArgs.Empty);
                // The path has 4001 samples, indices 0 to 4000. Columns 0, 2 and 3 are kept as X,
                // Y and Z.
                var computed = new float[4001, 3];
                for (int i = 0; i <= 4000; i++)
                {
                    computed[i, 0] = form.m_pointPairs[0, i, 0];
                    computed[i, 1] = form.m_pointPairs[0, i, 2];
                    computed[i, 2] = form.m_pointPairs[0, i, 3];
                }

                string plan = Path.Combine(folder, "plan_a.xml");
                // With true, a second file named from the plan, plan_q3.xml, is written beside it.
                doc.FileWriteCAM(plan, true);
                Assert.True(File.Exists(Path.Combine(folder, "plan_q3.xml")));
                // Cleared so that the 2.0 read later can only come from the plan.
                form.dataGridViewRamps[0, 0].Value = null;
                form.FileLoad2D(plan);

                // The plan's X, Y and Z (to its four decimals) come back as the robot path's
                // columns 1 to 3.
                for (int i = 0; i <= 4000; i += 40)
                {
                    for (int axis = 0; axis < 3; axis++)
                    {
                        Assert.Equal(computed[i, axis], form.m_pointPairs[0, i, axis + 1], 0.0001);
                    }
                }
                Assert.Equal(2.0, form.m_MoveTime);
                Assert.Equal(2.0, form.dataGridViewRamps[0, 0].Value);
                Assert.Equal(plan, form.RobotCamFileName);
            }
        }

        [Fact]
        public void RobotConfigurationBuildsTheArmOfItsFile()
        {
            using (var doc = new LanvaNormizer())
            {
                Path3DForm form = doc.Path3DDialog;
                // The robotic example names the example arm, beside it.
                doc.FileOpenWithFileName(Example("robotic_document.xml"));
                var robot = (SiMoRob.Robot)form.robot;
                // The angles are compared exactly, so this rounding of pi/2 has to match the
                // file's figure digit for digit.
                double h = 1.5707963;
                double[] a = { 0, 0.4318, 0.0203, 0, 0, 0 };
                double[] d = { 0.6, 0, 0.15005, 0.4318, 0, 0.1 };
                double[] alpha = { h, 0, -h, h, -h, 0 };
                Assert.Equal(6, form.dof);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(a[i], robot.links[i].a);
                    Assert.Equal(d[i], robot.links[i].d);
                    Assert.Equal(alpha[i], robot.links[i].alpha);
                }
                Assert.Equal(17.4, robot.links[1].m);
                Assert.Equal(107.815, robot.links[1].Gr);
                Assert.Equal(0.5, form.m_NegativePowerRatios[5]);
                Assert.False(form.b_IsParallelRobot);
                // The document keeps these as floats, hence the float literals.
                Assert.Equal(0.15005f, doc.Robot_OffsetPivot);
                Assert.Equal(0.4318f, doc.Robot_Length2);
                Assert.Equal(0.6f, doc.Robot_origin_z);

                // A configuration without its motor rows is refused and leaves the arm loaded.
                string broken = Path.Combine(folder, "broken.xml");
                File.WriteAllText(broken, "<RobotConfiguration><Link JointType=\"0\" /></RobotConfiguration>");
                Assert.ThrowsAny<Exception>(() => doc.LoadRobotConfig(broken));
                // The same instance, not a rebuilt one.
                Assert.Same(robot, form.robot);
                Assert.Equal(0.4318f, doc.Robot_Length2);
            }
        }

        [Fact]
        public void EveryLicenceKeyIsRefused()
        {
            using (var doc = new LanvaNormizer())
            {
                foreach (LanvaNormizer.LicenseModule module in Enum.GetValues(typeof(LanvaNormizer.LicenseModule)))
                {
                    // The module's name is the failure message, so a failing run names the module
                    // that took the key.
                    Assert.False(doc.SetLicenseKey(module, "4F2A-91C7-0B3E-D5A8"), module.ToString());
                }
                // The gates read the same holders.
                Assert.Equal(string.Empty, doc.Path3DDialog.License.LicenseKey);
                Assert.Equal(string.Empty, doc.Path3DDialog.spline1D_Y.v());
                Assert.Equal(string.Empty, doc.Path3DDialog.robot.LicenseKey);
            }
        }

        [Fact]
        public void CamRunWithPathShowsTheDriveStandInsResult()
        {
            string document = Path.Combine(folder, "cam_document.xml");
            File.Copy(Example("cam_document.xml"), document);
            using (var doc = new LanvaNormizer())
            {
                Path3DForm form = doc.Path3DDialog;
                doc.FileOpenWithFileName(document);
                form.checkBoxPath.Checked = true;
                bool stop = false;
                // Polls every 20 ms while the click runs on this thread. It passes back the time
                // of its last answer so that each new plan is answered once.
                var drive = new Thread(() =>
                {
                    DateTime answered = DateTime.Now;
                    while (!Volatile.Read(ref stop))
                    {
                        answered = DriveStandIn.Program.AnswerNewPlan(folder, answered);
                        Thread.Sleep(20);
                    }
                });
                drive.Start();
                form.ButtonCAM_Click(null, EventArgs.Empty);
                // The click returns only after the run, so the thread is stopped and joined before
                // the result is read.
                Volatile.Write(ref stop, true);
                drive.Join();

                var result = new DataSet();
                result.ReadXml(Path.Combine(folder, "CAM_Path", "result.xml"));
                Func<string, double> figure = table => Convert.ToDouble(result.Tables[table].Rows[0]["#number"]);
                // The master's cycloidal move, 100 in 2 s, peaks at 2 pi 100 / 2^2.
                Assert.Equal(2 * Math.PI * 100 / 4, figure("maxF_X"), 1);
                // The largest of the four maxima, rounded to two decimals as the text shows it.
                double force = Math.Round(Math.Max(figure("maxF_X"), Math.Max(figure("maxF_Y"), Math.Max(figure("maxF_Z"), figure("maxF_XYZ_Abs")))), 2);
                // Built from the same table entries the form uses, with force and move time
                // formatted by entry 115.
                Assert.Equal(StringTable.StringEntry330() + "Annin_11_bal" + StringTable.StringEntry114() + force.ToString(StringTable.StringEntry115()) +
                    StringTable.StringEntry116() + 2.0.ToString(StringTable.StringEntry115()) + StringTable.StringEntry117(), form.GetText());
            }
        }
    }
}
