using System;
using Assets.Scripts.Network;
using Assets.Scripts.Utils.Log;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Menu
{
	/// <summary>
	/// Script for a search result found with FindRidersScript.
	/// </summary>
	public class FindRidersSearchResultScript : MonoBehaviourWithLog
	{
		/// <summary>
		/// The rider identifier.
		/// </summary>
		public int RiderId;
		/// <summary>
		/// The rider name text.
		/// </summary>
		public Text RiderName;
		/// <summary>
		/// The route distance text.
		/// </summary>
		public Text RiderRouteDistance;
		/// <summary>
		/// The route distance units.
		/// </summary>
		public Text RouteDistanceUnits;
		/// <summary>
		/// The avatar background.
		/// </summary>
		public Image AvatarBackground;
		/// <summary>
		/// The rider avatar.
		/// </summary>
		public Image RiderAvatar;
		/// <summary>
		/// The background.
		/// </summary>
		public Image Background;

		/// <summary>
		/// Global rider following action
		/// </summary>
		public Action<int> FollowRiderAction { private get; set; }

		/// <summary>
		/// Follows given rider, can't be called, when action is null, which should not happen,
		/// Action is set when initializing.
		/// </summary>
		public void Follow()
		{
			// Guards against a click on a result row whose action was never set; SetSearchResult
			// assigns it when a row is created.
			if (FollowRiderAction == null)
            {
				logger.Error("Follow rider action not assigned!");
				return;
			}

			logger.Info($"Follow rider id {RiderId}");
			FollowRiderAction(RiderId);
		}

		/// <summary>
		/// Loads the avatar.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		public void LoadAvatar(int userId)
		{
			// Every call starts a new download, and nothing tracks the state of one that is
			// already running.
			StartCoroutine(DownloadManager.LoadAvatarCoroutine(DownloadManager.GetAvatarUrl(userId),
				(texture, error) =>
				{
					if (texture)
					{
						// The callback touches RiderAvatar without a null check, unlike the nearby
						// list.
						RiderAvatar.gameObject.SetActive(true);
						RiderAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
							Vector2.zero);
					}
					else
					{
						RiderAvatar.gameObject.SetActive(false);
					}
				},
				(int)DownloadManager.AvatarSize.Small
			));
		}
	}
}
