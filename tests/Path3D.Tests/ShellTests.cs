using System;
using System.Reflection;
using System.Windows.Forms.DataVisualization.Charting;
using LanvaNor;
using Xunit;

// The program's forms and the libraries' key state are shared; the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Path3D.Tests
{
    /// <summary>
    /// The program's jobs through LanvaNormizer and its Path3DForm, as the hosts join them.
    /// </summary>
    [Collection("UI")]
    public class ShellTests
    {
        // A CAM plan: master X from 0 to 100, Y rising and falling, Z flat, no smoothing.
        static readonly double[,] CamPoints = { { 0, 0, 0 }, { 30, 20, 0 }, { 60, 35, 0 }, { 100, 0, 0 } };

        // A document with the points in the first three grid columns, a 2 s move with the given
        // ramps, and the cycloidal move, the one move type that needs no licence.
        static LanvaNormizer Document(double[,] points, double ramp)
        {
            var doc = new LanvaNormizer();
            Path3DForm form = doc.Path3DDialog;
            form.dataGridViewBasePoints.Rows.Add(points.GetLength(0));
            for (int row = 0; row < points.GetLength(0); row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    form.dataGridViewBasePoints[col, row].Value = points[row, col];
                }
            }
            form.dataGridViewRamps[0, 0].Value = 2.0;
            form.dataGridViewRamps[1, 0].Value = ramp;
            form.dataGridViewRamps[2, 0].Value = ramp;
            form.comboBoxMoveType.SelectedIndex = (int)SiMoPoly.MovementTypes.Cycloid - 1;
            return doc;
        }

        static LanvaNormizer CamDocument()
        {
            LanvaNormizer doc = Document(CamPoints, 0.5);
            doc.Path3DDialog.m_OptiCategory = OptimizationCategory.CAM;
            doc.Path3DDialog.SetDisplayMode();
            return doc;
        }

        // The highest follower position the CAM result reaches.
        static float Peak(LanvaNormizer doc)
        {
            float peak = 0;
            for (int i = 0; i <= 4000; i++) peak = Math.Max(peak, doc.GetPointValue(0, i, 2));
            return peak;
        }

        /// <summary>
        /// Puts the curve and robot libraries in the state a refused key never reaches, for the
        /// code behind the program's licence checks, and takes it back afterwards.
        /// </summary>
        internal sealed class BehindTheKeyCheck : IDisposable
        {
            static readonly FieldInfo Caption = typeof(PolynomialCurve).GetField("caption", BindingFlags.NonPublic | BindingFlags.Static);
            static readonly FieldInfo RobotId = typeof(SiMoRob.Robot).GetField("_id", BindingFlags.NonPublic | BindingFlags.Static);
            static readonly FieldInfo GaName = typeof(Optimizer).GetField("name", BindingFlags.NonPublic | BindingFlags.Static);
            static readonly FieldInfo HcName = typeof(PatternSearch).GetField("___serial_number", BindingFlags.NonPublic | BindingFlags.Static);

            public BehindTheKeyCheck()
            {
                Caption.SetValue(null, "test");
                RobotId.SetValue(null, "test");
                GaName.SetValue(null, "test");
                HcName.SetValue(null, "test");
            }

            public void Dispose()
            {
                Caption.SetValue(null, string.Empty);
                RobotId.SetValue(null, string.Empty);
                GaName.SetValue(null, string.Empty);
                HcName.SetValue(null, string.Empty);
                typeof(SiMoRob.Robot).GetField("_auth", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }

        /// <summary>
        /// Runs a job that shows message boxes, answers each with OK, and returns their texts.
        /// </summary>
        static System.Collections.Generic.List<string> AnsweringMessages(Action job)
        {
            var texts = new System.Collections.Generic.List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (System.Windows.Forms.Form open in System.Windows.Forms.Application.OpenForms)
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
                        open.Close();
                        return;
                    }
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Dispose(); }
            return texts;
        }

        // Six points a PUMA-like arm reaches, in metres, tool pointing down.
        static readonly double[,] PathPoints = { { 0.5, -0.2, 0.3 }, { 0.52, -0.1, 0.32 }, { 0.55, 0, 0.35 }, { 0.5, 0.15, 0.4 }, { 0.47, 0.25, 0.38 }, { 0.45, 0.3, 0.35 } };

        static LanvaNormizer RoboticDocument()
        {
            LanvaNormizer doc = Document(PathPoints, 0.3);
            for (int row = 0; row < PathPoints.GetLength(0); row++)
            {
                doc.Path3DDialog.dataGridViewBasePoints[4, row].Value = Math.PI;
            }
            return doc;
        }

        // The cost the Manual button reports after its caption.
        static double ManualCost(Path3DForm form)
        {
            form.ButtonManual_Click(null, EventArgs.Empty);
            return Convert.ToDouble(form.GetText().Substring(App.Text.StringTable.StringEntry280().Length));
        }

        [Fact]
        public void ManualComputesTheRobotPath()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                Assert.InRange(ManualCost(form), 0, 10);
                Assert.Equal(OptimizationStatus.Manual, form.m_OptimizationStatus);

                // The path runs from the first point to the last, and at every sample the joint
                // angles put the arm on it.
                Assert.Equal(0.5f, doc.GetPointValue(0, 0, 1), 4);
                Assert.Equal(0.35f, doc.GetPointValue(0, 4000, 3), 4);
                for (int i = 0; i <= 4000; i += 500)
                {
                    var q = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
                    for (int j = 0; j < 6; j++) q[j] = doc.GetPointValue(0, i, 7 + j);
                    var pose = form.robot.kine(q);
                    for (int j = 0; j < 3; j++) Assert.Equal(doc.GetPointValue(0, i, 1 + j), pose[j], 3);
                }
            }
        }

        // Point to point with smoothing: the joint curves take over from the Cartesian lead-in where
        // waypoint 2's smoothing begins, and the arm keeps the lead-in's speed there (the path
        // parameter is the chord length, so the lead-in moves one unit of path per unit).
        static void AssertSteadyHandOver(Path3DForm form, int slot)
        {
            double[] positions = form.NormalizedPositions;
            double length = form.m_ParameterLength;
            double handOver = form.spline.AxisSplines()[0].Knots()[2] - form.spline.AxisSplines()[0].Knots()[1] - form.spline.SmoothingDistance()[2];
            int first = 0;
            while (positions[first] * length < handOver) first++;
            for (int i = first; i < first + 3; i++)
            {
                double step = 0;
                for (int col = 1; col <= 3; col++) step += Math.Pow(form.m_pointPairs[slot, i + 1, col] - form.m_pointPairs[slot, i, col], 2);
                Assert.InRange(Math.Sqrt(step) / ((positions[i + 1] - positions[i]) * length), 0.95, 1.05);
            }
        }

        [Fact]
        public void JointCurvesTakeOverAtTheLeadInSpeed()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                for (int row = 0; row < PathPoints.GetLength(0); row++)
                {
                    form.dataGridViewBasePoints[6, row].Value = 0.02;
                    for (int col = 15; col < 20; col++) form.dataGridViewBasePoints[col, row].Value = 0.02;
                }
                form.comboBoxSplineType.SelectedItem = App.Text.StringTable.StringEntry085();
                form.comboBoxSmoothGrade.SelectedIndex = 2;
                form.textBoxDeltaRange.Text = "0.02";
                AnsweringMessages(() => doc.SetPathAndSmoothOptions(0, 0));
                AssertSteadyHandOver(form, 0);

                // The remote client's cost function draws its candidate into the next slot.
                doc.TargetFunctionEnergy();
                AssertSteadyHandOver(form, form.m_DataBufferFillIndex);
            }
        }

        // Pumps the messages the worker sends while the test waits for it.
        static void PumpWhile(Func<bool> busy)
        {
            while (busy())
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        // Runs the Start button's job to its end.
        static void StartAndWait(Path3DForm form)
        {
            form.Show();
            form.ButtonStartStop.PerformClick();
            PumpWhile(() => form.optimizerThread.IsAlive);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartOptimizesThePathAndWritesItBack(bool geneticAlgorithm)
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                double manual = ManualCost(form);
                form.textBoxDeltaRange.Text = "0.02";
                form.checkBoxGA.Checked = geneticAlgorithm;
                StartAndWait(form);

                Assert.True(form.bestCost < manual - 0.01);
                Assert.Equal(App.Text.StringTable.StringEntry098(), form.ButtonStartStop.Text);
                // The two points at each end are pinned; the inner ones moved within the range.
                int moved = 0;
                for (int row = 0; row < PathPoints.GetLength(0); row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        double value = Convert.ToDouble(form.dataGridViewBasePoints[col, row].Value);
                        double shift = Math.Abs(value - PathPoints[row, col]);
                        Assert.InRange(shift, 0, row < 2 || row > 3 ? 1e-12 : 0.02 + 1e-9);
                        if (shift > 1e-6) moved++;
                    }
                }
                Assert.True(moved > 0);
            }
        }

        [Fact]
        public void StartKeepsPerAxisSmoothingTheOrientationBoxAsksFor()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                for (int row = 0; row < PathPoints.GetLength(0); row++)
                {
                    for (int col = 15; col < 20; col++) form.dataGridViewBasePoints[col, row].Value = 0.01;
                }
                // -5: each axis keeps its own smoothing distance and lead offset.
                form.textBoxDeltaOrientation.Text = "-5";
                form.textBoxDeltaRange.Text = "0.02";
                StartAndWait(form);

                Assert.Equal("0.01", form.dataGridViewBasePoints[15, 2].Value);
            }
        }

        [Fact]
        public void StopEndsARunningOptimization()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                ManualCost(form);
                form.textBoxDeltaRange.Text = "0.02";
                form.checkBoxGA.Checked = true;
                form.Show();
                form.ButtonStartStop.PerformClick();
                PumpWhile(() => form.evaluationCount < 500);
                form.ButtonStartStop.PerformClick();
                PumpWhile(() => form.optimizerThread.IsAlive);
                // A whole run of the genetic algorithm takes about 40000 evaluations.
                Assert.InRange(form.evaluationCount, 500, 2000);
                Assert.Equal(OptimizationStatus.Stopped, form.m_OptimizationStatus);
            }
        }

        [Fact]
        public void RemoteClientOptimizesThroughTheDocument()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                doc.Path3DDialog.textBoxDeltaRange.Text = "0.02";
                AnsweringMessages(() => doc.SetPathAndSmoothOptions(0, 0));

                // Positions and orientations of six points and the three path offsets.
                Assert.Equal(6 * 3 * 2 + 3, doc.Dimension);
                for (int id = 0; id < doc.Dimension; id++)
                {
                    Assert.InRange(doc.GetOptiPara(id), doc.GetOptiParaMin(id), doc.GetOptiParaMax(id));
                }
                double before = doc.TargetFunctionEnergy();
                // Point 3's y, moved to the top of its range.
                int id3 = 2 * 3 * 2 + 1;
                Assert.Equal(0.02, doc.GetOptiParaMax(id3) - doc.GetOptiPara(id3), 9);
                doc.SetOptiPara(id3, doc.GetOptiParaMax(id3));
                Assert.NotEqual(before, doc.TargetFunctionEnergy());
                doc.SetResults();
                Assert.Equal(0.02, Convert.ToDouble(doc.Path3DDialog.dataGridViewBasePoints[1, 2].Value), 9);
                Assert.Same(doc.Path3DDialog.m_pointPairs, doc.Points);
            }
        }

        [Fact]
        public void PathCostReadsTheRampsWhereTheLayoutPutsThem()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                form.textBoxDeltaRange.Text = "0.02";
                // The path parameters with a smoothing distance and a lead offset per axis, scored
                // by the plain cost (no energy, no point to point).
                AnsweringMessages(() => doc.SetPathAndSmoothOptions(1, -5));
                form.IOptimization.Objective(form.IOptimization);

                Assert.Equal(0.3, form.m_StartRamp);
                Assert.Equal(0.3, form.m_StopRamp);
            }
        }

        [Fact]
        public void CamButtonComputesThePlanAndDrawsIt()
        {
            using (LanvaNormizer doc = CamDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                form.ButtonCAM_Click(null, EventArgs.Empty);

                // The master runs over the whole plan and the follower passes through its points.
                Assert.Equal(0f, doc.GetPointValue(0, 0, 0), 3);
                Assert.Equal(100f, doc.GetPointValue(0, 4000, 0), 3);
                Assert.Equal(0f, doc.GetPointValue(0, 4000, 2), 3);
                Assert.InRange(Peak(doc), 34.9f, 36f);

                Chart position = (Chart)typeof(GraphsForm).GetField("chart1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form.Graphs);
                Assert.True(position.Series[0].Points.Count > 0);
            }
        }
        [Fact]
        public void CamJobsLeaveASinglePointAlone()
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = Document(new double[,] { { 0, 0, 0 } }, 0.5))
            {
                Path3DForm form = doc.Path3DDialog;
                form.m_OptiCategory = OptimizationCategory.CAM;
                form.SetDisplayMode();
                form.Show();
                form.ButtonCAM_Click(null, EventArgs.Empty);
                form.ButtonCAMEvaluate();
                form.ButtonStartStop.PerformClick();

                // Nothing ran, and the buttons wait for a second point.
                Assert.Null(form.optimizerThread);
                Assert.True(form.ButtonAction2.Enabled);
                Assert.True(form.ButtonStartStop.Enabled);
                Assert.Equal(App.Text.StringTable.StringEntry106(), form.ButtonStartStop.Text);
            }
        }

        // The cam optimization runs on the worker; the controls it sets at its end must change on
        // the window's thread. Linear cams fit Y to Z's points, the others Z's extrema.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CamOptimizationSetsTheControlsOnTheWindowThread(bool extrema)
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = Document(new double[,] { { 0, 0, 0 }, { 30, 0, 20 }, { 60, 0, 35 }, { 100, 0, 0 } }, 0.5))
            {
                Path3DForm form = doc.Path3DDialog;
                form.m_OptiCategory = OptimizationCategory.CAM;
                form.SetDisplayMode();
                if (extrema) form.comboBoxSplineType.SelectedItem = App.Text.StringTable.StringEntry197();
                form.ButtonCAM_Click(null, EventArgs.Empty);
                var window = System.Threading.Thread.CurrentThread;
                bool elsewhere = false;
                EventHandler changed = (sender, e) => elsewhere |= System.Threading.Thread.CurrentThread != window;
                form.ButtonAction2.EnabledChanged += changed;
                form.ButtonStartStop.TextChanged += changed;
                form.comboBoxSplineType.SelectedIndexChanged += changed;
                StartAndWait(form);

                Assert.False(elsewhere);
                Assert.True(form.ButtonAction2.Enabled);
                Assert.Equal(App.Text.StringTable.StringEntry106(), form.ButtonStartStop.Text);
            }
        }

        [Fact]
        public void DraggingAKnotMovesThePoint()
        {
            using (LanvaNormizer doc = CamDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                form.ButtonCAM_Click(null, EventArgs.Empty);
                form.spline1D = form.spline1D_Y;

                // Graphs asks for the knot nearest to where the mouse went down.
                int knot = 0;
                form.getPointIndex(ref knot, 57);
                Assert.Equal(3, knot);
                form.updateDataOnPointChanged(knot, 55, 40);

                Assert.Equal(55.0, Convert.ToDouble(form.dataGridViewBasePoints[0, 2].Value));
                Assert.Equal(40.0, Convert.ToDouble(form.dataGridViewBasePoints[1, 2].Value));
                Assert.InRange(Peak(doc), 39.9f, 40f);
            }
        }

        [Fact]
        public void PasteFillsTheGrid()
        {
            using (LanvaNormizer doc = CamDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                form.Show();
                System.Windows.Forms.Clipboard.SetText("7\t8\n9\t10\n");
                form.dataGridViewBasePoints.CurrentCell = form.dataGridViewBasePoints[1, 1];
                form.MenuItemPaste.PerformClick();

                Assert.Equal("7", form.dataGridViewBasePoints[1, 1].Value);
                Assert.Equal("8", form.dataGridViewBasePoints[2, 1].Value);
                Assert.Equal("9", form.dataGridViewBasePoints[1, 2].Value);
                Assert.Equal("10", form.dataGridViewBasePoints[2, 2].Value);
                Assert.Equal(CamPoints.GetLength(0) + 1, form.dataGridViewBasePoints.Rows.Count);
            }
        }

        // An entry that is no number stops the job, and the buttons stay usable to correct it.
        [Theory]
        [InlineData("Manual")]
        [InlineData("Remote")]
        [InlineData("CAM")]
        [InlineData("Start")]
        public void AnEntryThatIsNoNumberLeavesTheButtonsUsable(string job)
        {
            using (new BehindTheKeyCheck())
            using (LanvaNormizer doc = job == "CAM" ? CamDocument() : RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                if (job == "Manual") form.textBoxDeltaOrientation.Text = "x";
                else form.dataGridViewBasePoints[7, 1].Value = "x";
                Action run;
                if (job == "Manual") run = () => form.ButtonManual_Click(null, EventArgs.Empty);
                else if (job == "Remote") run = form.ButtonManualRemote;
                else if (job == "CAM") run = () => form.ButtonCAM_Click(null, EventArgs.Empty);
                else run = form.ButtonStartStop.PerformClick;
                form.Show();
                Assert.Throws<FormatException>(run);

                Assert.True(job == "CAM" ? form.ButtonAction2.Enabled : form.ButtonAction1.Enabled);
                Assert.True(form.ButtonStartStop.Enabled);
                // The next click on Start starts a job rather than stopping one.
                Assert.NotEqual(App.Text.StringTable.StringEntry274(), form.ButtonStartStop.Text);
            }
        }

        [Fact]
        public void ManualAndStartRefuseWithoutKeys()
        {
            using (LanvaNormizer doc = RoboticDocument())
            {
                Path3DForm form = doc.Path3DDialog;
                form.Show();
                var shown = AnsweringMessages(() =>
                {
                    form.ButtonAction1.PerformClick();
                    form.ButtonStartStop.PerformClick();
                });

                string curveKeyMissing = App.Text.StringTable.StringEntry270();
                Assert.Equal(new[] { curveKeyMissing, curveKeyMissing }, shown);
                Assert.Null(form.optimizerThread);
                Assert.Equal(0f, doc.GetPointValue(0, 4000, 1));
            }
        }
    }
}
