// Stand-in for the Unity engine: Animator and animation events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A call to make on the animated object when its clip reaches the time.</summary>
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public bool IsName(string name)
        {
            return state != null && (name == state || name == "Base Layer." + state);
        }
    }

    /// <summary>
    /// Records the state that the scripts play and the bools they set, and fires the events of the
    /// clips that the host gives (AddClip) at their times, by SendMessage on the object. The first
    /// clip added is the default state; a clip named as a trigger plays on it.
    /// </summary>
    public class Animator : Behaviour
    {
        sealed class Clip
        {
            internal float length;
            internal AnimationEvent[] events;
        }

        Dictionary<string, Clip> clips = new Dictionary<string, Clip>();
        string defaultState;
        [NonSerialized] string state;
        [NonSerialized] float stateTime;
        [NonSerialized] int nextEvent;
        [NonSerialized] int plays;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>States played, in order (host side, for tests).</summary>
        public readonly List<string> played = new List<string>();

        public float playbackTime { get; set; }

        /// <summary>Host side: a state with its clip length and events.</summary>
        public void AddClip(string state, float length, params AnimationEvent[] events)
        {
            var sorted = (AnimationEvent[])events.Clone();
            Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            clips[state] = new Clip { length = length, events = sorted };
            if (defaultState == null)
                defaultState = state;
        }

        /// <summary>Without a time, a state already playing goes on; another starts from 0.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == state)
                    return;
                normalizedTime = 0f;
            }
            Begin(stateName, normalizedTime);
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTime);
        }

        /// <summary>Ends the recorder's playback mode, which this animator is never in.</summary>
        public void StopPlayback()
        {
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out var value) && value;
        }

        public void SetTrigger(string name)
        {
            if (clips.ContainsKey(name))
                Begin(name, 0f);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureState();
            return new AnimatorStateInfo(state);
        }

        void EnsureState()
        {
            if (state == null && defaultState != null)
                Begin(defaultState, 0f);
        }

        void Begin(string name, float normalizedTime)
        {
            clips.TryGetValue(name, out var clip);
            state = name;
            stateTime = normalizedTime * (clip?.length ?? 0f);
            plays++;
            played.Add(name);
            nextEvent = 0;
            while (clip != null && nextEvent < clip.events.Length && clip.events[nextEvent].time < stateTime)
                nextEvent++;
        }

        /// <summary>Its object was turned off: as in Unity, it starts again from the default state.</summary>
        internal void Rewind()
        {
            state = null;
        }

        /// <summary>Called each frame after the coroutines: the clip runs on and its due events fire.</summary>
        internal void Advance(float deltaTime)
        {
            EnsureState();
            if (state == null)
                return;
            stateTime += deltaTime;
            if (!clips.TryGetValue(state, out var clip))
                return;
            int play = plays;
            while (nextEvent < clip.events.Length && clip.events[nextEvent].time <= stateTime)
            {
                var e = clip.events[nextEvent++];
                go.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
                if (play != plays || !this || !go.activeInHierarchy)
                    break;
            }
        }
    }
}
