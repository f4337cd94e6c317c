// Stand-in for Unity's engine (UnityEngine): Random numbers.
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_Rng = new System.Random();

        // Float version: min and max both inclusive.
        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }

        // Int version: max exclusive; min when the range is empty.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return s_Rng.Next(min, max);
        }

        public static float value { get { return (float)s_Rng.NextDouble(); } }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
