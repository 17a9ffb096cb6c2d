// A plain stand-in for the Unity engine: vectors, maths, randomness, time, the log and attributes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only ever read at index 0, 1 or 2; any other index gives z in this stub, where Unity's
    /// Vector3 indexer throws, and Unity's indexer is public and settable.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Only ever read at index 0, 1 or 2; any other index gives z in this stub, where Unity's
        /// Vector3 indexer throws, and Unity's indexer is public and settable.
        /// </summary>
        internal float this[int i] => i == 0 ? x : i == 1 ? y : z;

        public float magnitude => (float)Math.Sqrt(Dot(this, this));

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Quaternion
    {
        /// <summary>
        /// This stub's struct holds no components, so identity is just its default value; Unity's
        /// identity is the rotation (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        // The maximum is excluded.
        public static int Range(int min, int max) => random.Next(min, max);

        // Both ends are included.
        public static float Range(float min, float max) => min + (max - min) * random.Next(0, 1000001) / 1000000f;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        // Unity's log is apart from the screen, so it goes to standard error.
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public class HideInInspector : Attribute
    {
    }

    public class SerializeField : Attribute
    {
    }
}
