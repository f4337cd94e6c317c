// Stand-in for Unity's engine (UnityEngine): renderers, materials, textures and meshes, keeping state only (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public class Renderer : Component
    {
        // Arrays held here are replaced, never changed in place, so a clone made by Instantiate may share them.
        Material[] mats = new Material[0];
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                Material[] a = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
                a[0] = value;
                mats = a;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The first access gives this renderer its own copy of the material, as in Unity.
        public Material material
        {
            get
            {
                if (mats.Length == 0 || mats[0] == null)
                    return null;
                if (mats[0].owner != GetInstanceID())
                {
                    Material[] a = (Material[])mats.Clone();
                    a[0] = Own(a[0]);
                    mats = a;
                }
                return mats[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] a = (Material[])mats.Clone();
                bool changed = false;
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != null && a[i].owner != GetInstanceID())
                    {
                        a[i] = Own(a[i]);
                        changed = true;
                    }
                }
                if (changed)
                    mats = a;
                return (Material[])a.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Own(Material shared)
        {
            var m = new Material(shared);
            m.name = shared.name + " (Instance)";
            m.owner = GetInstanceID();
            return m;
        }

        // The mesh is taken as a unit box around the object.
        public Bounds bounds
        {
            get { return new Bounds(transform.position, transform.lossyScale); }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        Color startColor = Color.white;
        Color endColor = Color.white;
        float startWidth = 1f;
        float endWidth = 1f;

        public void SetVertexCount(int count)
        {
            var a = new Vector3[Math.Max(count, 0)];
            Array.Copy(positions, a, Math.Min(positions.Length, a.Length));
            positions = a;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            var a = (Vector3[])positions.Clone();
            a[index] = position;
            positions = a;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool autodestruct { get; set; }
    }

    public class Mesh : Object
    {
    }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// A plain property in this stub: reading mesh gives back whatever was assigned, unlike
        /// Unity, where the first read gives the filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // Every shader name is known headless; the same name gives the same shader.
        public static Shader Find(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                shaders[name] = s;
            }
            return s;
        }

        // One id per property name, stable for the whole run.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    // Ids count up from 1 in the order names are first asked for (the first new
                    // name gets 1, the next 2), unlike the id values Unity hands out.
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        internal int owner;
        readonly Dictionary<string, object> values;

        public Material(Shader shader)
        {
            this.shader = shader;
            values = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            values = new Dictionary<string, object>(source.values);
            name = source.name;
        }

        public Shader shader { get; set; }

        public void SetColor(string propertyName, Color color)
        {
            values[propertyName] = color;
        }

        public void SetFloat(string propertyName, float value)
        {
            values[propertyName] = value;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            values[propertyName] = texture;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            values[propertyName + "_Offset"] = offset;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values;

        public MaterialPropertyBlock()
        {
            values = new Dictionary<int, object>();
        }

        internal MaterialPropertyBlock(MaterialPropertyBlock source)
        {
            values = new Dictionary<int, object>(source.values);
        }

        public void AddColor(int nameID, Color value)
        {
            values[nameID] = value;
        }

        public void AddFloat(int nameID, float value)
        {
            values[nameID] = value;
        }

        public void Clear()
        {
            values.Clear();
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored in this stub, while Unity builds a mip chain for the
        /// texture when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        // No pixels exist headless: reading from the active render target and uploading are empty steps.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> released = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        // Reuses a released texture of the same size, as Unity's pool does.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            RenderTexture t = released.Find(r => r != null && r.width == width && r.height == height && r.depth == depthBuffer);
            if (t != null)
            {
                released.Remove(t);
                return t;
            }
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // Released textures stay in this list for the rest of the run until GetTemporary hands
            // one back, whereas Unity frees pooled temporaries that go unused for a few frames.
            if (temp != null && !released.Contains(temp))
                released.Add(temp);
        }
    }

    public static class Graphics
    {
        // Nothing is drawn; as in Unity, dest becomes the active render target.
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
        }

        /// <summary>
        /// mat and pass are ignored in this stub, unlike Unity, which renders source into dest
        /// through that material pass; only the active target changes.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
        }
    }
}
