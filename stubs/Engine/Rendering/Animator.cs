// Stand-in of the Unity engine's Animator and TextMesh: they keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Plays a model's animations (here: keeps its parameters and state).</summary>
    public class Animator : Behaviour
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, int> integers = new Dictionary<string, int>();
        private HashSet<string> triggers = new HashSet<string>();
        private string state;
        private float stateTime;

        /// <summary>Sets a float parameter.</summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        /// <summary>Sets an int parameter.</summary>
        public void SetInteger(string name, int value) => integers[name] = value;

        /// <summary>Sets a trigger.</summary>
        public void SetTrigger(string name) => triggers.Add(name);

        /// <summary>Clears a trigger.</summary>
        public void ResetTrigger(string name) => triggers.Remove(name);

        /// <summary>Jumps to a state at a normalized time.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateTime = normalizedTime;
        }

        /// <summary>Advances the animation by deltaTime seconds.</summary>
        public void Update(float deltaTime) => stateTime += deltaTime;
    }

    /// <summary>3D text.</summary>
    public class TextMesh : Component
    {
        /// <summary>The text shown.</summary>
        public string text { get; set; }
    }
}
