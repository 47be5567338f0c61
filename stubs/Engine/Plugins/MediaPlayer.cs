// Stand-in of the AVPro Video plug-in's MediaPlayer (RenderHeads): only used as a field type.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Plays a video (unused here: the training uses the engine's VideoPlayer).</summary>
    public class MediaPlayer : MonoBehaviour
    {
    }
}
