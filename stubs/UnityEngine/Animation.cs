// Stand-in for Unity's engine (UnityEngine): Animator and Animation, keeping state only (no clips are evaluated).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly int name;
        readonly int tag;

        internal AnimatorStateInfo(int nameHash, int tagHash)
        {
            name = nameHash;
            tag = tagHash;
        }

        public int nameHash
        {
            get { return name; }
        }

        public int tagHash
        {
            get { return tag; }
        }
    }

    public struct AnimationInfo
    {
        readonly AnimationClip animationClip;

        internal AnimationInfo(AnimationClip clip)
        {
            animationClip = clip;
        }

        public AnimationClip clip
        {
            get { return animationClip; }
        }
    }

    public sealed class AnimationClip : Object
    {
        internal float clipLength;

        public float length
        {
            get { return clipLength; }
        }
    }

    public class Animator : Behaviour
    {
        static readonly uint[] crcTable = BuildCrcTable();

        // Parameters are copied before the first write after Instantiate, so a clone never shares them.
        Dictionary<string, object> parameters;
        int parametersOwner;
        int stateHash;
        float stateTime;
        AnimationClip stateClip;

        public float speed { get; set; } = 1f;

        // CRC-32 of the name, as Unity computes it: the same name always gives the same hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        Dictionary<string, object> Parameters()
        {
            int id = GetInstanceID();
            if (parameters == null || parametersOwner != id)
            {
                parameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
                parametersOwner = id;
            }
            return parameters;
        }

        public void SetBool(string name, bool value)
        {
            // Any name is stored on first set, and an unknown name reads back as false or 0. Unity
            // only sets parameters defined in the controller and warns about unknown ones.
            Parameters()[name] = value;
        }

        public bool GetBool(string name)
        {
            object v;
            return parameters != null && parameters.TryGetValue(name, out v) && v is bool && (bool)v;
        }

        public void SetFloat(string name, float value)
        {
            Parameters()[name] = value;
        }

        public float GetFloat(string name)
        {
            object v;
            return parameters != null && parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f;
        }

        // A trigger stays set: there are no transitions to consume it.
        public void SetTrigger(string name)
        {
            Parameters()[name] = true;
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // The layer argument is ignored, so one state is shared by all layers, whereas Unity
            // keeps a state per layer. normalizedTime is stored but never read.
            stateHash = stateNameHash;
            stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Before any Play, nameHash is 0 rather than the hash of the layer's default state as
            // in Unity. tagHash is always 0.
            return new AnimatorStateInfo(stateHash, 0);
        }

        // Never in a transition, so the next state is empty.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(0, 0);
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        // The current state plays one clip of length 1 second.
        public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
        {
            if (stateClip == null)
                stateClip = new AnimationClip { clipLength = 1f };
            return new[] { new AnimationInfo(stateClip) };
        }
    }

    public sealed class AnimationState
    {
        internal float started;
        internal bool playing;

        internal AnimationState(string name)
        {
            this.name = name;
        }

        internal AnimationState(AnimationState source)
        {
            name = source.name;
            layer = source.layer;
            started = source.started;
            playing = source.playing;
        }

        public string name { get; private set; }
        public int layer { get; set; }

        public float time
        {
            get { return playing ? Time.time - started : 0f; }
        }
    }

    public class Animation : Behaviour
    {
        // States are copied before the first change after Instantiate, so a clone never shares them.
        Dictionary<string, AnimationState> states;
        int statesOwner;
        string current = string.Empty;

        Dictionary<string, AnimationState> States()
        {
            int id = GetInstanceID();
            if (states == null || statesOwner != id)
            {
                var copy = new Dictionary<string, AnimationState>();
                if (states != null)
                    foreach (var pair in states)
                        copy[pair.Key] = new AnimationState(pair.Value);
                states = copy;
                statesOwner = id;
            }
            return states;
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!States().TryGetValue(name, out s))
                {
                    // An unknown name gives a new, stopped state here. Unity's indexer gives null
                    // for it.
                    s = new AnimationState(name);
                    states[name] = s;
                }
                return s;
            }
        }

        // Plays the default (last played) animation.
        public bool Play()
        {
            return Play(current);
        }

        // Plays the named animation alone: every other state stops.
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            // This stops states on every layer, while Unity's default play mode stops only those
            // on the same layer.
            foreach (AnimationState s in states.Values)
                if (s != target)
                    s.playing = false;
            if (!target.playing)
            {
                target.playing = true;
                target.started = Time.time;
            }
            current = animation;
            // Always true here. Unity returns false when the animation cannot be played.
            return true;
        }

        public void Rewind(string name)
        {
            this[name].started = Time.time;
        }
    }
}
