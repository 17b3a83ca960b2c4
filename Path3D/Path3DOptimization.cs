/*
 * Enumerates optimization categories and the states of an optimization run.
 */
using SharpDX;

namespace Path3D
{
	public enum OptimizationCategory
	{
		Robotic,
		CAM
	}

	public enum OptimizationStatus
	{
		NoOpti,
		Manual,
		Running,
		Stopped
	}
}
