/*
 * Renders one row of the splits grid: rank, name, time and avatar, with a background chosen from
 * the leader and main-rider flags. The grid script sets Leader, MainRider and LeaderTime before
 * SetResult because the time text depends on them. It then calls LoadAvatar, which downloads the
 * picture at most once per row. UpdateTime and ShowPosition let the owner refresh the main rider's
 * live gap and reveal its rank later.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Utils.Formatters;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Splits
{
    public class RiderSplitResult : MonoBehaviour
    {
        public enum AvatarDownloadState
        {
            NotStarted = 0,
            Loading,
            Succeed,
            Failed
        }

        private const string LeaderBackground = "Splits\\split_leader_background";
        private const string ResultBackground = "Splits\\split_result_background";

        public Text rank;
        public Text userName;
        public Image avatar;
        public Image avatarBackground;
        public Text time;

        private bool leader;
        private bool mainRider;
        /// <summary>
        /// Stays NotStarted until the first LoadAvatar call; any other state blocks further
        /// downloads on this row.
        /// </summary>
        private AvatarDownloadState avatarState;

        public UserSplitResult Result { get; private set; }

        public double LeaderTime { get; set; }

        public bool MainRider
        {
            get => mainRider;
            set
            {
                mainRider = value;
                // The main rider's row hides its rank text until ShowPosition turns it back on.
                rank.enabled = !value;
                SetResultBackground();
            }
        }

        public bool Leader
        {
            get => leader;
            set
            {
                leader = value;
                SetResultBackground();
            }
        }

        public void SetResult(UserSplitResult result, IRider[] allRiders)
        {
            Result = result;
            rank.text = Result.position.ToString();
            userName.text = Result.name;
            // The leader shows its absolute time and every other row shows its gap to LeaderTime;
            // for example, a leader at 600 and a result at 645 show 45.
            time.text = TimeFormatter.Format(Leader ? Result.time : Result.time - LeaderTime, Leader ? TimeFormat.Default : TimeFormat.HmsMs);
            var rider = allRiders.FirstOrDefault(r => r.UserID == Result?.userId);
            if (rider != null)
                avatarBackground.color = rider.Color;
            else
                avatarBackground.color = Result == null ? VTColor.Blue : VTColor.RiderColors[Result.userId % VTColor.RiderColors.Length];
        }

        private void SetResultBackground()
        {
            var backgroundImage = GetComponent<Image>();
            var background = Resources.Load(Leader ? LeaderBackground : ResultBackground) as Texture2D;
            backgroundImage.sprite = Sprite.Create(background, new Rect(0, 0, background.width, background.height), new Vector2());
            // The main-rider tint wins over the leader tint.
            backgroundImage.color = MainRider ? VTColor.Blue : Leader ? Color.white : VTColor.Black;
        }

        public void LoadAvatar()
        {
            if (Result == null) return;
            if (avatarState != AvatarDownloadState.NotStarted) return;
            var avatarUrl = DownloadManager.GetAvatarUrl(Result.userId);
            LoadAvatar(avatarUrl);
        }

        public void UpdatePosition()
        {
            if (Result == null) return;
            // Shows the stored position plus one, and a row at position 1 drops its leader look.
            rank.text = (Result.position + 1).ToString();
            if (Result.position == 1)
                Leader = false;
        }

        public void UpdateTime(double timeDiff, int position)
        {
            Result.position = position;
            time.text = TimeFormatter.Format(timeDiff, TimeFormat.SignedHmsMs);
            // A non-positive position is shown as its absolute value with a plus, so -5 becomes
            // "5+"; the rank stays hidden until ShowPosition.
            rank.text = Mathf.Abs(position) + (position > 0 ? "" : "+");
            rank.enabled = false;
        }

        public void ShowPosition()
        {
            rank.enabled = true;
        }

        protected void LoadAvatar(string avatarUrl)
        {
            avatarState = AvatarDownloadState.Loading;
            StartCoroutine(DownloadManager.LoadAvatarCoroutine(avatarUrl, (texture, error) =>
            {
                // A Unity object tests false when it is null or destroyed, so a failed download
                // hides the avatar image.
                if (texture)
                {
                    avatar.gameObject.SetActive(true);
                    avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    avatarState = AvatarDownloadState.Succeed;
                }
                else
                {
                    avatar.gameObject.SetActive(false);
                    avatarState = AvatarDownloadState.Failed;
                }
            }, (int)DownloadManager.AvatarSize.Small));
        }
    }
}
