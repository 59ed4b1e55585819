// Stand-in of the Unity engine's Animator, written from the game's calls.
// There is no controller asset and nothing moves: the Animator records which state each layer
// plays and since when. Every state lasts 1 s, so its normalizedTime grows by 1 a second (past 1
// too, as the engine's does), counted in scaled time while the Animator is enabled.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What a layer plays: its state's name and normalized time.</summary>
    public struct AnimatorStateInfo
    {
        readonly string stateName;
        readonly float time;

        internal AnimatorStateInfo(string stateName, float normalizedTime)
        {
            this.stateName = stateName;
            time = normalizedTime;
        }

        public float normalizedTime => time;

        /// <summary>True when the state has this name (no layer prefix here).</summary>
        public bool IsName(string name) => stateName != null && stateName == name;
    }

    /// <summary>A clip a layer plays; the game only counts them.</summary>
    public struct AnimatorClipInfo { }

    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
    }

    public class Animator : Behaviour
    {
        sealed class LayerState
        {
            internal string name;
            internal float start;
            internal float enteredAt;
        }

        // Runtime state, fresh in an Instantiate copy as the engine's copy starts anew (readonly
        // fields are not copied).
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        // What the controller asset would hold, kept by an Instantiate copy.
        List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        List<string>[] layerStates = new List<string>[0];

        // The Animator's own clock: scaled time counted only while enabled.
        float clockBefore, clockStart;
        bool counting = true;

        /// <summary>The clock stops and resumes with enabled.</summary>
        internal override void SetEnabled(bool value)
        {
            Sync();
            base.SetEnabled(value);
            Sync();
        }

        void Sync()
        {
            if (counting == base.enabled) return;
            if (counting) clockBefore += Time.time - clockStart;
            else clockStart = Time.time;
            counting = base.enabled;
        }

        float Clock
        {
            get
            {
                Sync();
                return counting ? clockBefore + Time.time - clockStart : clockBefore;
            }
        }

        /// <summary>Stand-in for the controller asset's behaviours: called when a state is entered.</summary>
        public void AddBehaviour(StateMachineBehaviour b) => behaviours.Add(b);

        /// <summary>Stand-in for the controller asset's layers: names the states layer
        /// <paramref name="layer"/> has, so Play/CrossFade with layer -1 play them there, as the
        /// engine plays a state on the first layer that has it. Undeclared states play on layer 0.</summary>
        public void AddLayerStates(int layer, params string[] stateNames)
        {
            if (layerStates.Length <= layer)
            {
                var grown = new List<string>[layer + 1];
                layerStates.CopyTo(grown, 0);
                layerStates = grown;
            }
            if (layerStates[layer] == null) layerStates[layer] = new List<string>();
            layerStates[layer].AddRange(stateNames);
        }

        int LayerOf(string stateName, int layer)
        {
            if (layer >= 0) return layer;
            for (int i = 0; i < layerStates.Length; i++)
                if (layerStates[i] != null && layerStates[i].Contains(stateName)) return i;
            return 0;
        }

        /// <summary>Plays the state from <paramref name="normalizedTime"/>, or from 0. As in the
        /// engine, with no time given the state the layer already plays goes on where it is (no
        /// restart, no OnStateEnter); a time given re-enters it there.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Go(stateName, LayerOf(stateName, layer), normalizedTime);

        /// <summary>Like Play; the target state counts as current at once (no blend is kept).</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity) =>
            Go(stateName, LayerOf(stateName, layer), normalizedTimeOffset);

        void Go(string stateName, int layer, float normalizedTime)
        {
            bool timeGiven = !float.IsNegativeInfinity(normalizedTime);
            if (!timeGiven && layers.TryGetValue(layer, out LayerState current) && current.name == stateName) return;
            layers[layer] = new LayerState { name = stateName, start = timeGiven ? normalizedTime : 0f, enteredAt = Clock };
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(layer);
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateMachineEnter(this, 0);
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateEnter(this, info, layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layers.TryGetValue(layerIndex, out LayerState s)
                ? new AnimatorStateInfo(s.name, s.start + (Clock - s.enteredAt))
                : default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            layers.ContainsKey(layerIndex) ? new AnimatorClipInfo[1] : new AnimatorClipInfo[0];

        /// <summary>Host view: the state layer <paramref name="layer"/> plays, or null.</summary>
        public string CurrentStateName(int layer) => layers.TryGetValue(layer, out LayerState s) ? s.name : null;

        // Parameters: without a controller every name exists, unset ones read as the default.
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetInteger(string name, int value) => ints[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;

        /// <summary>The base layer's weight is always 1, as in the engine; other layers start at 0.</summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex > 0) weights[layerIndex] = weight;
        }

        public float GetLayerWeight(int layerIndex) =>
            layerIndex == 0 ? 1f : weights.TryGetValue(layerIndex, out float w) ? w : 0f;
    }
}
