// Stand-in for the Direct3D math library (D3DXMath): a plain 4x4 matrix, the only type that
// the renderer interfaces name.
namespace D3DXMath
{
    /// <summary>
    /// A row-major 4x4 matrix.
    /// </summary>
    public struct Matrix4
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;
    }
}
