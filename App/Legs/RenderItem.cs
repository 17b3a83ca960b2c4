/*
 * Holds one drawable item's state as settable properties: world matrix, dirty-frame count, object
 * slot, and the mesh, index range and topology to draw with; no code here reads them.
 */
using SharpDX;

namespace App.Legs
{
	internal class RenderItem
	{
		#region Fields
		Matrix world = Matrix.Identity;
		/// <summary>
		/// Starts at 3 rather than 0; objectIndex starts at -1 until a caller assigns a slot.
		/// </summary>
		int numFramesDirty = 3;
		int objectIndex = -1;
		#endregion

		#region Properties      
		public string Name { get; set; }

		public Matrix World
		{
			get { return world; }
			set { world = value; }
		}

		public int DirtyFrames
		{
			get { return numFramesDirty; }
			set { numFramesDirty = value; }
		}

		public int ObjectIndex
		{
			get { return objectIndex; }
			set { objectIndex = value; }
		}

		public DX12GameProgramming.MeshGeometry Geometry { get; set; }
		public SharpDX.Direct3D.PrimitiveTopology Topology { get; set; } = SharpDX.Direct3D.PrimitiveTopology.TriangleList;
		public int IndexCount { get; set; }
		public int StartIndex { get; set; }
		public int BaseVertex { get; set; }

		#endregion

	}
}
