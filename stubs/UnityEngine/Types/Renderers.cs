// Stand-in for the engine's renderers, particle systems and lights: they keep their settings, nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mMaterials;
        bool mInstanced;
        MaterialPropertyBlock mBlock;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        // A renderer with no material given gets one blank material of its own.
        Material[] Shared => mMaterials ?? (mMaterials = new[] { new Material(Shader.Find("Standard")) });

        public Material sharedMaterial
        {
            get => Shared.Length > 0 ? Shared[0] : null;
            set { mMaterials = new[] { value }; mInstanced = false; }
        }

        // The first read gives this renderer its own copies of the shared materials, as the engine does.
        public Material[] materials
        {
            get
            {
                Material[] m = Shared;
                if (!mInstanced)
                {
                    for (int i = 0; i < m.Length; i++)
                        if (m[i] != null) m[i] = new Material(m[i]) { name = m[i].name + " (Instance)" };
                    mInstanced = true;
                }
                return (Material[])m.Clone();
            }
            set { mMaterials = (Material[])value.Clone(); mInstanced = true; }
        }
        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { mMaterials = new[] { value }; mInstanced = true; }
        }

        // A null block clears the override.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { mBlock = null; return; }
            if (mBlock == null) mBlock = new MaterialPropertyBlock();
            mBlock.CopyFrom(properties);
        }

        // Art is blank: the world box of a unit cube on the object.
        public Bounds bounds => Collider.WorldBox(transform, Vector3.zero, Vector3.one);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    // Plays for main.duration seconds of game time (for ever when looping); there are no particles.
    public class ParticleSystem : Component
    {
        enum State { Stopped, Playing, Paused }

        State mState = State.Playing;
        float mStart = float.NaN, mPausedAt;
        bool mLoop = true;
        float mDuration = 5f;

        public struct MainModule
        {
            readonly ParticleSystem mSystem;
            internal MainModule(ParticleSystem system) { mSystem = system; }
            public bool loop { get => mSystem.mLoop; set => mSystem.mLoop = value; }
        }

        public MainModule main => new MainModule(this);

        // Play on awake: the clock starts when the system is first looked at.
        float Elapsed
        {
            get
            {
                if (float.IsNaN(mStart)) mStart = Time.time;
                return mState == State.Paused ? mPausedAt : Time.time - mStart;
            }
        }

        bool SelfAlive => mState != State.Stopped && (mLoop || Elapsed < mDuration);

        public bool IsAlive(bool withChildren = true)
        {
            if (!withChildren) return SelfAlive;
            foreach (ParticleSystem p in Systems(true)) if (p.SelfAlive) return true;
            return false;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                if (!p.SelfAlive) p.mStart = Time.time;
                else if (p.mState == State.Paused) p.mStart = Time.time - p.mPausedAt;
                p.mState = State.Playing;
            }
        }

        // No particles are kept, so there are none to clear.
        public void Clear(bool withChildren = true) { }

        // Moves the clock to t (or on by t) and leaves the system paused there.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                float at = restart || p.mState == State.Stopped ? t : p.Elapsed + t;
                p.mPausedAt = at;
                p.mStart = Time.time - at;
                p.mState = State.Paused;
            }
        }

        ParticleSystem[] Systems(bool withChildren) =>
            withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
        public LightShadowResolution shadowResolution = LightShadowResolution.FromQualitySettings;
        public float shadowStrength = 1f;
        public float shadowNormalBias = 0.4f;
        public int cullingMask = -1;
    }
}
