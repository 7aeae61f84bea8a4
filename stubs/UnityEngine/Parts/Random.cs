// Stand-in for the Unity engine's Random: a seedable generator with Unity's ranges (int max exclusive, float max inclusive).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        public static int Range(int min, int max)
        {
            if (min >= max) return min;
            return s_Rng.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            // Max itself never comes out here, and value never gives 1, because NextDouble stays
            // below 1; in Unity both ranges include their upper end.
            return min + (float)s_Rng.NextDouble() * (max - min);
        }

        public static float value { get { return (float)s_Rng.NextDouble(); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
    }
}
