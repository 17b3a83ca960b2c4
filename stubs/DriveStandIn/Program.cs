// Stands in for the drive program, a host this project does not have. With the Path box ticked,
// the CAM button (and optimizeSERVOsoftCAM) writes the CAM plan beside the document, CAM.xml for
// the X axis and CAM_q2.xml, CAM_q3.xml for Y and Z, and waits two seconds for a new result file
// in the CAM_Path folder. This program watches the folder named on its command line and answers
// each new plan with the single-row tables WaitForResults reads (column "#number"): the peak
// force on each axis and of their resultant for a 1 kg load, the plan's moving time and, as the
// comment, the plan's application.
//   mono DriveStandIn.exe <folder of the saved document>      (Ctrl+C ends it)
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace DriveStandIn
{
    public static class Program
    {
        // The load moved along the plan [kg].
        private const double Mass = 1.0;

        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            Console.WriteLine("Waiting for CAM.xml in " + folder);
            // A plan already there is from an earlier run.
            DateTime answered = DateTime.Now;
            while (true)
            {
                answered = AnswerNewPlan(folder, answered);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// When the folder's CAM.xml was written after answered, writes the result for it to
        /// CAM_Path/result.xml and returns the plan's write time. A plan that can't be read yet
        /// (still being written) is tried again at the next call.
        /// </summary>
        public static DateTime AnswerNewPlan(string folder, DateTime answered)
        {
            string plan = Path.Combine(folder, "CAM.xml");
            DateTime written = File.Exists(plan) ? File.GetLastWriteTime(plan) : answered;
            if (written <= answered)
            {
                return answered;
            }
            DataSet result;
            try
            {
                result = Result(folder);
            }
            catch (Exception)
            {
                return answered;
            }
            string results = Path.Combine(folder, "CAM_Path");
            Directory.CreateDirectory(results);
            // Written beside the folder and moved in, so the program never reads half a file.
            string temporary = results + ".tmp";
            result.WriteXml(temporary);
            string file = Path.Combine(results, "result.xml");
            File.Delete(file);
            File.Move(temporary, file);
            Console.WriteLine("Answered " + plan + ": peak force " + result.Tables["maxF_XYZ_Abs"].Rows[0][0] + " N");
            return written;
        }

        private static DataSet Result(string folder)
        {
            DataSet x = Read(Path.Combine(folder, "CAM.xml"));
            DataTable lawX = x.Tables["CAMLawPath"];
            DataTable lawY = Read(Path.Combine(folder, "CAM_q2.xml")).Tables["CAMLawPath"];
            DataTable lawZ = Read(Path.Combine(folder, "CAM_q3.xml")).Tables["CAMLawPath"];
            double maxX = 0, maxY = 0, maxZ = 0, maxXYZ = 0;
            for (int i = 0; i < lawX.Rows.Count; i++)
            {
                double fx = Mass * Acceleration(lawX, i);
                double fy = Mass * Acceleration(lawY, i);
                double fz = Mass * Acceleration(lawZ, i);
                maxX = Math.Max(maxX, Math.Abs(fx));
                maxY = Math.Max(maxY, Math.Abs(fy));
                maxZ = Math.Max(maxZ, Math.Abs(fz));
                maxXYZ = Math.Max(maxXYZ, Math.Sqrt(fx * fx + fy * fy + fz * fz));
            }
            DataSet result = new DataSet("CAM_Path");
            Add(result, "maxF_X", maxX);
            Add(result, "maxF_Y", maxY);
            Add(result, "maxF_Z", maxZ);
            Add(result, "maxF_XYZ_Abs", maxXYZ);
            Add(result, "actualRunTime", XmlConvert.ToDouble(x.Tables["CAMHeader"].Rows[0]["MOVING_TIME"].ToString()));
            Add(result, "inputComment", x.Tables["CAMPlan"].Rows[0]["APPLICATION"]);
            return result;
        }

        private static DataSet Read(string file)
        {
            DataSet plan = new DataSet();
            plan.ReadXml(file);
            return plan;
        }

        private static double Acceleration(DataTable law, int row)
        {
            return XmlConvert.ToDouble(law.Rows[row]["Data2"].ToString());
        }

        // WaitForResults reads the numbers in this machine's format.
        private static void Add(DataSet result, string name, object value)
        {
            DataTable table = result.Tables.Add(name);
            table.Columns.Add("#number");
            table.Rows.Add(Convert.ToString(value, CultureInfo.CurrentCulture));
        }
    }
}
