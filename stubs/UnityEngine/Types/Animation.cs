// Stand-in for the engine's animation assets: clips with their events, controllers and override controllers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationClip : Object
    {
        public AnimationEvent[] events = new AnimationEvent[0];

        // Every clip is a blank placeholder of the animator's fixed clip length.
        public float length => Animator.ClipLength;
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    // Replaces clips of another controller by the original clip's name.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> mOverrides = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        AnimationClip Original(string name)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
                if (c != null && c.name == name) return c;
            return null;
        }

        // The clip that plays in place of the original clip of that name; null when the controller has no such clip.
        public AnimationClip this[string name]
        {
            get => mOverrides.TryGetValue(name, out AnimationClip c) && c != null ? c : Original(name);
            set => mOverrides[name] = value;
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                if (runtimeAnimatorController == null) return new AnimationClip[0];
                AnimationClip[] clips = runtimeAnimatorController.animationClips;
                var result = new AnimationClip[clips.Length];
                for (int i = 0; i < clips.Length; i++) result[i] = clips[i] != null ? this[clips[i].name] : null;
                return result;
            }
            set { }
        }
    }
}
