using SharpDX;

namespace Path3D
{
	public enum OptimizationCategory
	{
		Robotic,
		CAM,
		// The other files' names for the robotic (point path) category.
		Points = Robotic,
		softCAM = Robotic
	}

	public enum OptimizationStatus
	{
		NoOpti,
		Manual,
		Running,
		Stopped
	}
}
