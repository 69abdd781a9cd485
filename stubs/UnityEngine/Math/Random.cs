// Stand-in for UnityEngine.Random: one shared System.Random behind Unity's static calls (not Unity's code).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();

        // min inclusive, max exclusive; max <= min gives min.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return s_rng.Next(min, max);
        }

        // Both ends inclusive (within float rounding).
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)s_rng.NextDouble();
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        // Uniform random rotation: a point drawn in the 4D unit ball, normalized.
        public static Quaternion rotation
        {
            get
            {
                while (true)
                {
                    Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float n = Quaternion.Dot(q, q);
                    if (n > 1e-4f && n <= 1f) return Quaternion.Normalize(q);
                }
            }
        }
    }
}
