/*
 * Keeps the form's base-points grid and an external path calculation in step: after writing the
 * form's settings as CAM.xml beside the file named in the title, it polls a CAM_Path folder for a
 * result file newer than the call and reads force and run-time values from it. Keyboard shortcuts
 * and click handlers in the same class copy grid cells to the clipboard, paste tab-separated text
 * into the grid starting at the current cell, and insert blank rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Path3D
{
    public partial class Path3DForm : Form
    {
        /// <summary>
        /// Only GeneticAlgorithms is numbered explicitly, so HillClimbing gets 2.
        /// </summary>
        public enum OptimizationType { GeneticAlgorithms = 1, HillClimbing };

        /// <summary>
        /// Returns 0 with all three ref outputs set, or -1 when the title is "CAM0", no newer file
        /// appears within waitTime seconds, or any step throws; a failure while reading can leave
        /// actualRunTime already overwritten.
        /// </summary>
        private int WaitForResults(int waitTime, ref string inputComment, ref double maxForce, ref double actualRunTime)
        {
            try
            {
                // The window title is used as a file path, and "CAM0" marks a form with no file.
                if (this.Text != "CAM0") { Parent_LanvaNormizer.FileWriteCAM(Path.GetDirectoryName(this.Text) + @"\CAM.xml", true); }
                else { return -1; }


                // A failure here is only logged; GetFiles in the loop would then throw and the
                // catch below returns -1.
                try { Directory.CreateDirectory(Path.GetDirectoryName(this.Text) + @"\CAM_Path"); }
                catch (Exception e)
                {
                    Console.WriteLine(@"{0}", e.ToString());
                }
                Stopwatch stopWatch = Stopwatch.StartNew();
                bool enterLoop = true;
                String newestPath = "CAM0";
                // Files last written before this moment never count as results, so an old result
                // left in the folder is ignored.
                DateTime newestPath_WriteTime = DateTime.Now;
                while (enterLoop)
                {
                    Thread.Sleep(50);

                    string[] files = Directory.GetFiles(Path.GetDirectoryName(this.Text) + @"\CAM_Path");
                    Array.Sort(files, new FileInfoComparer());
                    // After sorting, only the last file is checked, and it is accepted only if its
                    // write time is later than the baseline.
                    if (files.Length != 0 && (DateTime.Compare(File.GetLastWriteTime(files[files.Length - 1]), newestPath_WriteTime) > 0))
                    {
                        newestPath = files[files.Length - 1];
                        newestPath_WriteTime = File.GetLastWriteTime(files[files.Length - 1]);
                        enterLoop = false;
                        // Waits another 20 ms before the file is read below.
                        Thread.Sleep(20);
                    }
                    // waitTime is in seconds, so 30 gives 30000 ms; the file check runs first, so
                    // a file found on the final pass still counts.
                    if (stopWatch.ElapsedMilliseconds > waitTime*1000) { enterLoop = false; }
                }

                // newestPath changes from "CAM0" only when a result file was accepted.
                if (newestPath != "CAM0")
                {
                    DataSet dataSetPath = new DataSet();
                    dataSetPath.ReadXml(newestPath);
                    CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                    // Each value comes from the "#number" column of the first row of its table and
                    // is parsed with the thread's current culture; a missing table or value
                    // throws, and the method returns -1.
                    double maxF_X = Convert.ToDouble(dataSetPath.Tables["maxF_X"].Rows[0]["#number"], culture);
                    double maxF_Y = Convert.ToDouble(dataSetPath.Tables["maxF_Y"].Rows[0]["#number"], culture);
                    double maxF_Z = Convert.ToDouble(dataSetPath.Tables["maxF_Z"].Rows[0]["#number"], culture);
                    double maxF_XYZ_Abs = Convert.ToDouble(dataSetPath.Tables["maxF_XYZ_Abs"].Rows[0]["#number"], culture);
                    actualRunTime = Math.Round(Convert.ToDouble(dataSetPath.Tables["actualRunTime"].Rows[0]["#number"], culture), 2);
                    inputComment = dataSetPath.Tables["inputComment"].Rows[0]["#number"].ToString();
                    // Takes the signed maximum rounded to two places, so 1.2, 3.456, 2.0 and 3.4
                    // give 3.46.
                    maxForce = Math.Round(Math.Max(maxF_X, Math.Max(maxF_Y, Math.Max(maxF_Z, maxF_XYZ_Abs))),2);
                    return 0;

                }
                else { return -1; }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}", e.ToString());
                return -1;
            }
        }

        public delegate void SetTextDelegate(string text);

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // KeyData must equal the combination exactly, so Ctrl+Shift+C matches no branch.
            if (e.KeyData == (Keys.C | Keys.Control))
                CopySelectedCells();
            else if (e.KeyData == (Keys.V | Keys.Control))
                PasteFromClipboard();
            else if (e.KeyData == (Keys.I | Keys.Control))
                InsertRow(sender, e);
        }

        private void CopySelectedCells()
        {

            // Skips copying when nothing is selected or a cell is being edited.
            if (dataGridViewBasePoints.GetCellCount(DataGridViewElementStates.Selected) > 0 && !dataGridViewBasePoints.CurrentCell.IsInEditMode)
            {
                // Row headers are hidden only while the clipboard content is built, so the copied
                // text leaves out the header column.
                dataGridViewBasePoints.RowHeadersVisible = false;
                DataObject dataObj = dataGridViewBasePoints.GetClipboardContent();
                if (dataObj != null)
                {
                    Clipboard.SetDataObject(dataObj);
                }
                dataGridViewBasePoints.RowHeadersVisible = true;
            }
        }

        private void OnCopyClick(object sender, EventArgs e)
        {
            CopySelectedCells();

        }

        private void PasteFromClipboard()
        {
            try
            {
                string s = Clipboard.GetText();

                // Removes one trailing line break so it does not become an empty last line, which
                // would stop the loop early anyway.
                if(s.EndsWith("\n")) { s = s.Remove(s.LastIndexOf("\n"), 1); }

                string[] lines = s.Split('\n');

                int iRow = dataGridViewBasePoints.CurrentCell.RowIndex;
                int iCol = dataGridViewBasePoints.CurrentCell.ColumnIndex;

                // With RowCount 5, current row 3 and 4 lines, 7 > 5, so 4 - (5 - 3) = 2 rows are
                // appended.
                if (lines.Length + iRow > dataGridViewBasePoints.RowCount)
                {
                    dataGridViewBasePoints.AllowUserToAddRows = false;
                    dataGridViewBasePoints.Rows.Insert(dataGridViewBasePoints.RowCount, lines.Length - (dataGridViewBasePoints.RowCount - iRow));
                }

                DataGridViewCell oCell;

                foreach (string line in lines)
                {
                    // An empty line ends the paste.
                    if (line.Length > 0)
                    {
                        string[] sCells = line.Split('\t');

                        for (int i = 0; i < sCells.GetLength(0); ++i)
                        {
                            // Values beyond the last grid column are dropped.
                            if (iCol + i >= dataGridViewBasePoints.ColumnCount)
                            {
                                break;
                            }

                            oCell = dataGridViewBasePoints[iCol + i, iRow];
                            // A read-only cell keeps its value but still uses up its clipboard
                            // value, so later values stay in their columns.
                            if (!oCell.ReadOnly)
                            {
                                // Text that does not convert to the cell's type throws
                                // FormatException; cells pasted before it keep their new values.
                                oCell.Value = Convert.ChangeType(sCells[i], oCell.ValueType);
                            }

                        }
                        iRow++;
                    }
                    else
                    {
                        break;
                    }
                }
                dataGridViewBasePoints.AllowUserToAddRows = true;
                dataGridViewBasePoints.Update();
            }
            catch (FormatException)
            {
                dataGridViewBasePoints.AllowUserToAddRows = true;
                MessageBox.Show("The data you pasted is in the wrong format for the cell");
                return;
            }

        }

        private void OnPasteClick(object sender, EventArgs e)
        {
            PasteFromClipboard();
        }



        /// <summary>
        /// Bound to Ctrl+I; inserts one blank row at the current cell's index, pushing that row
        /// down.
        /// </summary>
        private void InsertRow(object sender, EventArgs e)
        {
            try
            {
                int iRow = dataGridViewBasePoints.CurrentCell.RowIndex;
                dataGridViewBasePoints.Rows.Insert(iRow,1);
                dataGridViewBasePoints.Update();
            }
            catch (FormatException)
            {
                MessageBox.Show("The data you pasted is in the wrong format for the cell");
                return;
            }

        }
    }
}
