// Stand-in of the Unity engine's Animator and TextMesh: with no renderer, the animator plays nothing; the
// text mesh keeps its text.
namespace UnityEngine
{
    /// <summary>Plays a model's animations (here: nothing to play).</summary>
    public class Animator : Behaviour
    {
        /// <summary>Sets a float parameter.</summary>
        public void SetFloat(string name, float value)
        {
        }

        /// <summary>Sets an int parameter.</summary>
        public void SetInteger(string name, int value)
        {
        }

        /// <summary>Sets a trigger.</summary>
        public void SetTrigger(string name)
        {
        }

        /// <summary>Clears a trigger.</summary>
        public void ResetTrigger(string name)
        {
        }

        /// <summary>Jumps to a state at a normalized time.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
        }

        /// <summary>Advances the animation by deltaTime seconds.</summary>
        public void Update(float deltaTime)
        {
        }
    }

    /// <summary>3D text.</summary>
    public class TextMesh : Component
    {
        /// <summary>The text shown.</summary>
        public string text { get; set; }
    }
}
