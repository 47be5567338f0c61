using Assets.Scripts.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.NearbyList
{
	// rider item which also contains
	// name, ftp, avatar and upper background

	public class NearbyRiderDetailItem : NearbyRiderItem
	{
		/// <summary>
		/// The rider name.
		/// </summary>
		public Text RiderName;

		/// <summary>
		/// The rider ftp.
		/// </summary>
		public Text RiderFTP;

		/// <summary>
		/// The background.
		/// </summary>
		public Image BackgroundImage;

		/// <summary>
		/// The avatar.
		/// </summary>
		public Image Avatar;

		/// <summary>
		/// Avatar Image download state.
		/// </summary>
		public AvatarDownloadState AvatarState;

		
		/// <summary>
		/// Drives the one-download-per-view rule in NearbyListScript.SetAvatar: only NotStarted
		/// triggers a download, and Failed stays final.
		/// </summary>
		public enum AvatarDownloadState
        {
			NotStarted = 0,
			Loading = 1,
			Succeed = 2,
			Failed = 3
        }
	}
}
