// Stand-in for Unity.Mathematics: the quaternion type, its identity, and its conversion to the
// engine's Quaternion.
namespace Unity.Mathematics
{
    public struct quaternion
    {
        private readonly float _x;
        private readonly float _y;
        private readonly float _z;
        private readonly float _w;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            _x = x;
            _y = y;
            _z = z;
            _w = w;
        }

        public static implicit operator UnityEngine.Quaternion(quaternion q)
        {
            return new UnityEngine.Quaternion(q._x, q._y, q._z, q._w);
        }
    }
}
