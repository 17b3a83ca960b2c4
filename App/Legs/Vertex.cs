/*
 * Vertex record holding a position and a tangent, packed sequentially.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace App.Legs
{
	internal enum Kind
	{
		Default
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	internal struct Vertex
	{
		public Vector3 Position;

		public Vector4 Tangent;
	}
}
