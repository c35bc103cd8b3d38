// Stand-in for the engine's Shader, Material, MaterialPropertyBlock and textures: they hold their values, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> sFound = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();
        static readonly Dictionary<int, Color> sGlobalColors = new Dictionary<int, Color>();
        static readonly Dictionary<int, float> sGlobalFloats = new Dictionary<int, float>();

        public static int globalMaximumLOD = int.MaxValue;

        // The same shader object for the same name, as the engine gives.
        public static Shader Find(string name)
        {
            // Any unknown name gets a new shader here, so a non-null name never gives null;
            // Unity's Shader.Find returns null when no shader has that name.
            if (name == null) return null;
            if (!sFound.TryGetValue(name, out Shader s)) sFound[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!sIds.TryGetValue(name, out int id)) sIds[name] = id = sIds.Count + 1;
            return id;
        }

        public static void SetGlobalColor(int nameID, Color value) { sGlobalColors[nameID] = value; }
        public static void SetGlobalFloat(int nameID, float value) { sGlobalFloats[nameID] = value; }
        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
    }

    // Named values as a material or property block keeps them.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void Clear() { colors.Clear(); }
        public void SetColor(int nameID, Color value) { colors[nameID] = value; }

        internal void CopyFrom(MaterialPropertyBlock o)
        {
            Clear();
            foreach (var p in o.colors) colors[p.Key] = p.Value;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> mColors = new Dictionary<int, Color>();
        int mRenderQueue = -1;

        public Shader shader;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTexture = source.mainTexture;
            mRenderQueue = source.mRenderQueue;
            foreach (var p in source.mColors) mColors[p.Key] = p.Value;
        }

        // -1 means the shader's own queue (geometry, 2000).
        public int renderQueue { get => mRenderQueue >= 0 ? mRenderQueue : 2000; set => mRenderQueue = value; }

        // An unset colour reads as white, the usual default of a tint.
        public Color GetColor(int nameID) => mColors.TryGetValue(nameID, out Color c) ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) { mColors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> sPool = new List<RenderTexture>();
        public int depth;

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        // Reuses a released texture of the same size when there is one.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            int i = sPool.FindIndex(t => t.width == width && t.height == height && t.depth == depthBuffer);
            if (i < 0) return new RenderTexture(width, height, depthBuffer);
            RenderTexture rt = sPool[i];
            sPool.RemoveAt(i);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !sPool.Contains(temp)) sPool.Add(temp);
        }
    }

    // A camera that never delivers a picture: it only keeps whether it is playing.
    public class WebCamTexture : Texture
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
