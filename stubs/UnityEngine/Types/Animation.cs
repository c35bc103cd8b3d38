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
    }

    public class AnimationClip : Object
    {
        public AnimationEvent[] events = new AnimationEvent[0];

        // Every clip is a blank placeholder of the animator's fixed clip length.
        public float length => Animator.ClipLength;
    }

    // A state of a controller's state machine: its full path, tag and clip, and the state it goes on to when the clip ends
    // (none: it stays, looping).
    public class AnimatorState
    {
        public string path, tag, clip, next;
    }

    // A transition from any state: set a trigger (bool true) or a bool to the value, and the animator enters the state.
    public class AnimatorTransition
    {
        public string parameter, state;
        public bool value = true;
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        // The state machine (the controller asset's graph, as the placeholder art gives it).
        public List<AnimatorState> states = new List<AnimatorState>();
        public List<AnimatorTransition> transitions = new List<AnimatorTransition>();
    }

    // Replaces clips of another controller by the original clip's name.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> mOverrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { Base(controller); }

        // The controller whose states and clips this one plays.
        public RuntimeAnimatorController runtimeAnimatorController { get => mBase; set => Base(value); }
        RuntimeAnimatorController mBase;
        void Base(RuntimeAnimatorController controller)
        {
            mBase = controller;
            states = controller?.states ?? new List<AnimatorState>();
            transitions = controller?.transitions ?? new List<AnimatorTransition>();
        }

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
