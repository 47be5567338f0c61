namespace UnityEngine.MatrixExtensions
{
    /// <summary>
    /// Reads a camera pose (a transform matrix whose columns are the camera's axes and position).
    /// </summary>
    public static class Matrix4x4Extensions
    {
        /// <summary>
        /// The translation, from the fourth column.
        /// </summary>
        public static Vector3 ExtractPosition(this Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        /// <summary>
        /// The rotation that turns forward (Z) into the third column and up (Y) into the second.
        /// </summary>
        public static Quaternion ExtractRotation(this Matrix4x4 matrix)
        {
            return Quaternion.LookRotation(new Vector3(matrix.m02, matrix.m12, matrix.m22),
                new Vector3(matrix.m01, matrix.m11, matrix.m21));
        }
    }
}
