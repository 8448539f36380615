// Stand-in for the Unity engine (not the engine): the values, assets and services that the editor's
// scripts call, as plain data.
using System;
using System.IO;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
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
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity => new Quaternion { w = 1 };

        /// <summary>
        /// Rotates by z, then x, then y degrees, as the engine does.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double h = Math.PI / 360;
            double sx = Math.Sin(x * h), cx = Math.Cos(x * h);
            double sy = Math.Sin(y * h), cy = Math.Cos(y * h);
            double sz = Math.Sin(z * h), cz = Math.Cos(z * h);
            return new Quaternion
            {
                x = (float)(cy * sx * cz + sy * cx * sz),
                y = (float)(sy * cx * cz - cy * sx * sz),
                z = (float)(cy * cx * sz - sy * sx * cz),
                w = (float)(cy * cx * cz + sy * sx * sz),
            };
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0, 1, 0);
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1, 1, 1);
        public Texture mainTexture { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Component
    {
        public LightType type { get; set; } = LightType.Point;
    }

    public enum PrimitiveType { Sphere, Capsule, Cube }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeFieldAttribute : Attribute { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length == 0)
            {
                return null;
            }
            // Only checks that a file named path.* exists under Resources beside the program and
            // returns a new empty object named after it, unlike Unity, which loads the asset's
            // data.
            return new T { name = Path.GetFileName(path) };
        }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => s_random.Next(minInclusive, maxExclusive);

        /// <summary>
        /// Draws r, g and b directly, unlike Unity, which draws hue, saturation and value and
        /// converts them.
        /// </summary>
        public static Color ColorHSV() => new Color((float)s_random.NextDouble(), (float)s_random.NextDouble(), (float)s_random.NextDouble());
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Always gives defaultValue, ignoring the key, unlike Unity, which returns the stored
        /// string when the key exists.
        /// </summary>
        public static string GetString(string key, string defaultValue) => defaultValue;
    }
}
