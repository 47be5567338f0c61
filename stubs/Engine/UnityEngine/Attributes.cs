// Stand-in of the Unity engine's inspector attributes; only SerializeField has an effect (JsonUtility).
using System;

namespace UnityEngine
{
    /// <summary>Serializes a non-public field.</summary>
    public class SerializeField : Attribute
    {
    }

    /// <summary>Hides a field in the inspector.</summary>
    public class HideInInspector : Attribute
    {
    }

    /// <summary>A heading above fields in the inspector.</summary>
    public class HeaderAttribute : Attribute
    {
        /// <summary>A heading.</summary>
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>Limits a number field in the inspector.</summary>
    public class RangeAttribute : Attribute
    {
        /// <summary>A range from min to max.</summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    /// <summary>Runs a script in the editor too.</summary>
    public class ExecuteInEditMode : Attribute
    {
    }
}
