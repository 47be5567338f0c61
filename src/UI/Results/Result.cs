using System;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Results
{
    /// <summary>
    /// Texts and images of one results row, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class Result
    {
        public Text userRank;
        public Text userName;
        public Text userTime;
        public Text userTimeDifference;
        public Image avatarBackground;
        public Image userAvatar;
        public Image background;
    }
}
