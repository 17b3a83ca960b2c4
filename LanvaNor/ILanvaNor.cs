/*
 * Declares the COM-visible component contract through which a host drives the program. It covers
 * file and license commands, optimization parameters read and written by integer id with bounds
 * for each id, robot geometry, a three-dimensional point array and the state of an optimization
 * run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SharpDX;
using Path3D;

namespace LanvaNor
{
	[ComVisible(true)]
	[TypeConverter(typeof(ComponentConverter))]
	public interface ILanvaNor : IComponent, IDisposable
	{
		void ShowCOMDialog();

		void FileNewRobotic();

		void FileNewCAM();

		void FileOpen();

		void FileOpenWithFileName(string FileName);

		void FileWrite(string Path);

		double TargetFunctionEnergy();

		int Dimension
		{
			get;
		}

		/// <summary>
		/// Parameters are addressed by integer id, and GetOptiParaMin and GetOptiParaMax give the
		/// bounds for that same id.
		/// </summary>
		double GetOptiPara(int Id);

		void SetOptiPara(int Id, double value);

		void SetPathAndSmoothOptions(int Path, int Smooth);

		double GetOptiParaMin(int Id);

		double GetOptiParaMax(int Id);

		void SetResults();

		void FileSave();

		int FileSaveAs();

		bool FileOpenRobotCam();

		bool FileOpenRobotConfig();

		void FileOpenJetControlMCConfig();

		void FileExportCAM();

		void HTMLHelp_Click();

		void License_Base_Click();

		void License_Optimize_Curves_Click();

		void License_3D_Viewer_Click();

		void License_Robotics_Click();

		void License_HC_Click();

		void License_GA_Click();

		void About_Click();

		float Robot_Length1
		{
			get;
		}

		float Robot_Length2
		{
			get;
		}

		float Robot_OffsetPivot
		{
			get;
		}

		float Robot_LengthToolVector
		{
			get;
		}

		float Robot_BaseEccentricityX
		{
			get;
		}

		float Robot_BaseEccentricityZ
		{
			get;
		}

		float Robot_origin_x
		{
			get;
		}

		float Robot_origin_y
		{
			get;
		}

		float Robot_origin_z
		{
			get;
		}

		float[,,] Points
		{
			get;
		}

		/// <summary>
		/// Reads, and the setter below writes, one coordinate of one point on one curve, chosen by
		/// three integer ids.
		/// </summary>
		float GetPointValue(int curveId, int pointId, int coordinateId);

		void SetPointValue(int curveId, int pointId, int coordinateId, float value);

		char GetNumbers(int index1, int index2);

		int GetNumbersRGB(int index1, int index2);

		int GetNumbersLength(int index1);

		float m_Runtime
		{
			get;
		}

		int m_OptimizationStatus
		{
			get;
			set;
		}

		int m_DataBufferFillIndex
		{
			get;
			set;
		}

		bool m_DisplayProgress
		{
			get;
			set;
		}

		/// <summary>
		/// The new modifier hides the Dispose inherited through IComponent and IDisposable and
		/// declares it directly on this interface.
		/// </summary>
		new void Dispose();
	}
}
