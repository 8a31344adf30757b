// Stand-in for the Unity engine: math types, rendering components and materials as plain data.
using System.Collections.Generic;

namespace UnityEngine
{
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

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0.0f, 1.0f);
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Shader
    {
        private static readonly Dictionary<string, int> ids_ = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (ids_)
            {
                int id;
                if (!ids_.TryGetValue(name, out id))
                {
                    id = ids_.Count + 1;
                    ids_.Add(name, id);
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> floats_ = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value)
        {
            floats_[nameID] = value;
        }
    }

    /// <summary>
    /// Reading material gives this renderer its own material instance.
    /// </summary>
    public class Renderer : Component
    {
        private Material material_;

        public Material material
        {
            get { return material_ ?? (material_ = new Material()); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class GUISkin : ScriptableObject
    {
    }
}
