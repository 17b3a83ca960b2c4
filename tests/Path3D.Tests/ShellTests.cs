using System;
using System.Windows.Forms.DataVisualization.Charting;
using LanvaNor;
using Xunit;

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

        static LanvaNormizer CamDocument()
        {
            var doc = new LanvaNormizer();
            Path3DForm form = doc.Path3DDialog;
            form.m_OptiCategory = OptimizationCategory.CAM;
            form.SetDisplayMode();
            form.dataGridViewBasePoints.Rows.Add(CamPoints.GetLength(0));
            for (int row = 0; row < CamPoints.GetLength(0); row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    form.dataGridViewBasePoints[col, row].Value = CamPoints[row, col];
                }
            }
            form.dataGridViewRamps[0, 0].Value = 2.0;
            form.dataGridViewRamps[1, 0].Value = 0.5;
            form.dataGridViewRamps[2, 0].Value = 0.5;
            // The cycloidal move, the one move type that needs no licence.
            form.comboBoxMoveType.SelectedIndex = (int)SiMoPoly.MovementTypes.Cycloidial - 1;
            return doc;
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
                float peak = 0;
                for (int i = 0; i <= 4000; i++) peak = Math.Max(peak, doc.GetPointValue(0, i, 2));
                Assert.InRange(peak, 34.9f, 36f);

                Chart position = (Chart)typeof(GraphsForm).GetField("chart1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form.Graphs);
                Assert.True(position.Series[0].Points.Count > 0);
            }
        }
    }
}
