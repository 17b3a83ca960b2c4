using System;
using System.Diagnostics;
using System.Windows.Forms;
using SharpDX;
using App.Legs;
using DX12GameProgramming;

namespace LanvaNor
{
	/// <summary>
	/// The 3D view: owns the document object and, once a robot is loaded, poses the arm along the
	/// current path sample on every frame. The drawing belongs to the renderer (D3DApp).
	/// </summary>
	public class BoxApp : D3DApp
	{
		public LanvaNormizer Document;

		private LegSolver legSolver = new LegSolver();
		private Stopwatch clock = Stopwatch.StartNew();

		public BoxApp(IntPtr hInstance)
			: base(hInstance)
		{
			Document = new LanvaNormizer();
		}

		/// <summary>
		/// Only a floating (top-level) view is kept in front, so dialogs opened meanwhile are not
		/// hidden behind it.
		/// </summary>
		public void TopMost(bool on)
		{
			if (_window != null && _window.TopLevel)
			{
				_window.TopMost = on;
			}
		}

		/// <summary>
		/// Takes the arm geometry from the robot configuration: the two link lengths, the tool
		/// length as clearance, the base origin as pivot and the base eccentricities as the step
		/// offset. Offsets must be set before Initialize, which derives the reaches from them.
		/// </summary>
		public void loadRobot()
		{
			legSolver.SetFrontLength(Document.Robot_Length1);
			legSolver.SetRearLength(Document.Robot_Length2);
			legSolver.SetClearance(Document.Robot_LengthToolVector);
			legSolver.SetPivotPosition(new Vector3(Document.Robot_origin_x, Document.Robot_origin_y, Document.Robot_origin_z));
			legSolver.SetStepOffset(Document.Robot_BaseEccentricityX, Document.Robot_BaseEccentricityZ);
			legSolver.SetTotalOffset(Document.Robot_OffsetPivot);
			legSolver.Initialize();
		}

		/// <summary>
		/// Escape toggles the pause; the host hands the flag on to the dialog, which then skips
		/// graph refreshes.
		/// </summary>
		public void KeyUp(Keys key)
		{
			if (key == Keys.Escape)
			{
				_appPaused = !_appPaused;
			}
		}

		/// <summary>
		/// Keys act on release (KeyUp); a pressed key changes nothing yet.
		/// </summary>
		public void KeyDown(Keys key)
		{
		}

		/// <summary>
		/// Walks the 4001 samples of the current result once per move time and poses the arm at
		/// the sample reached: columns 1 to 3 hold the position, 4 to 6 the rotations.
		/// </summary>
		protected override void Update()
		{
			float runtime = Document.m_Runtime;
			if (!legSolver.IsInitialized || runtime <= 0)
			{
				return;
			}
			int sample = (int)(clock.Elapsed.TotalSeconds % runtime / runtime * GlobalMembersPath3DForm.DIMPOINTS);
			int curve = Document.m_DataBufferFillIndex;
			float[,,] points = Document.Points;
			legSolver.SetBasePosition(new Vector3(points[curve, sample, 1], points[curve, sample, 2], points[curve, sample, 3]));
			legSolver.ComputeSurfaceNormal(new Vector3(points[curve, sample, 4], points[curve, sample, 5], points[curve, sample, 6]));
			legSolver.UpdatePose();
		}
	}
}
