// Stands in for the Direct3D 12 framework's mesh container, which is not available here; the
// project only names the type (RenderItem.Geometry), so it holds nothing.
namespace DX12GameProgramming
{
    public class MeshGeometry
    {
    }
}
