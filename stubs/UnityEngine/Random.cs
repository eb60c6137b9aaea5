// Stand-in for UnityEngine.Random: a seeded pseudo-random generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        static int seedValue;

        [Serializable]
        public struct State { internal int seed; }

        public static int seed { get { return seedValue; } set { InitState(value); } }
        /// <summary>
        /// State keeps only the seed, so restoring it restarts the sequence instead of resuming
        /// where it was captured as Unity's does; numbers come from System.Random and differ from
        /// Unity's for the same seed.
        /// </summary>
        public static State state { get { return new State { seed = seedValue }; } set { InitState(value.seed); } }
        public static void InitState(int seed) { seedValue = seed; rng = new System.Random(seed); }

        public static float value { get { return (float)rng.NextDouble(); } }
        // float range: inclusive of both ends as in Unity (practically [min, max]).
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        // int range: max exclusive (returns min when max <= min).
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float RandomRange(float min, float max) { return Range(min, max); }
        public static int RandomRange(int min, int max) { return Range(min, max); }

        public static Vector2 insideUnitCircle
        {
            get { double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(rng.NextDouble()); return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r)); }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3); } }
        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
        public static Color ColorHSV() { return Color.HSVToRGB(value, value, value); }
    }
}
