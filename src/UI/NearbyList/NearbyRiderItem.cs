using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.NearbyList
{
	/// <summary>
	/// Simple rider item, which is displayed in 
	/// NearbyList view, or somewhere else, when
	/// displaying simple info
	/// </summary>
	public class NearbyRiderItem: MonoBehaviour, IRiderItem
	{
		
		/// <summary>
		/// The distance text.
		/// </summary>
		public Text RiderDistanceDifference;
		/// <summary>
		/// The rider representation image.
		/// </summary>
		public Image RiderImage;

		/// <summary>
		/// Units to display, if NULL won't be displayed
		/// </summary>
		public Text Units;
		/// <summary>
		/// Set on every list update. SortItems orders rows by this value, highest at the top.
		/// </summary>
		public float RouteDistance { get; set; }
	}
}
