// Stand-in of the Unity engine's Matrix4x4: a 4x4 float matrix (mRC = row R, column C).
namespace UnityEngine
{
    /// <summary>A 4x4 matrix; a new one is all zeros.</summary>
    public struct Matrix4x4
    {
        /// <summary>Elements, mRC = row R, column C.</summary>
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>Element at row, column.</summary>
        public float this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; default: return m33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
                    case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
                    case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
                    case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; default: m33 = value; break;
                }
            }
        }

        /// <summary>Sets a row.</summary>
        public void SetRow(int row, Vector4 v)
        {
            this[row, 0] = v.x;
            this[row, 1] = v.y;
            this[row, 2] = v.z;
            this[row, 3] = v.w;
        }

        /// <summary>Matrix times the column vector v.</summary>
        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            float[] r = new float[4];
            for (int i = 0; i < 4; i++)
            {
                r[i] = m[i, 0] * v.x + m[i, 1] * v.y + m[i, 2] * v.z + m[i, 3] * v.w;
            }
            return new Vector4(r[0], r[1], r[2], r[3]);
        }
    }
}
