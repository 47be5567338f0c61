using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Menu
{
	public class FindRidersScript : PhoneSizeScalingScript
	{
		/// <summary>
		/// Caps results shown per keystroke; results are taken in rider order, not by relevance.
		/// </summary>
		private const int SearchResultsLimit = 3;
		private const float resultHeight = 44f; //the height of each results
		private const float topPadding = 75f;
		private const float bottomPadding = 30f;

		/// <summary>
		/// Controller for settings, which contains global settings, so we don't duplicate it.
		/// </summary>
		public SettingsController settingsController;

		/// <summary>
		/// Training controller used for sending and receiving information about virtual riders.
		/// </summary>
		public RouteTrainingController trainingController;

		/// <summary>
		/// MenuScript object used for hiding the menu.
		/// </summary>
		public MenuScript menuScript;

		/// <summary>
		/// The panel canvas, the main GameObject in found riders modul.
		/// </summary>
		public Canvas panel;

		/// <summary>
		/// Parent object for search results gameobjects.
		/// </summary>
		public Canvas searchResultsCanvas;

		/// <summary>
		/// Prefab used for loading found riders.
		/// </summary>
		public GameObject riderSearchResultPrefab;

		/// <summary>
		/// Search text displayed in the left top corner.
		/// </summary>
		public Text searchText;

		/// <summary>
		/// Input field user can fill search name in.
		/// </summary>
		public InputField searchInput;

		// Dictionary with currently displayed search results
		private Dictionary<int, GameObject> displayedSearchResults = new Dictionary<int, GameObject>();

		protected override void Start()
		{
			base.Start();
			// Size the panel for zero results, which leaves only the top and bottom padding.
			UpdateHeight(0);
		}

		/// <summary>
		/// Initializes this module. Called when module is opened from the buttons.
		/// </summary>
		public void Init()
		{
			searchText.text = string.Empty;

			//Set the focus to the input field and activate it
			searchInput.Select();
			searchInput.ActivateInputField();
		}

		/// <summary>
		/// Update search results after every input.
		/// </summary>
		/// <param name="keyword">Keyword.</param>
		public void UpdateResults(string keyword)
		{
			var searchResults = SearchRiders(keyword);

			//check if there are any displayed search results that need to be removed
			CheckRemoveDisplayedResults(searchResults);

			//for every found rider check if it is already displayed and if not, add a new search result
			for (var i = 0; i < searchResults.Count; i++)
			{
				// Existing results are kept as they are, so their row stripe and distance are not
				// refreshed, and a new row's stripe follows its index in this search only.
				if (displayedSearchResults.Any(sr => sr.Key == searchResults[i].ID)) continue;

				GameObject searchResult = Instantiate(riderSearchResultPrefab, searchResultsCanvas.transform);
				SetSearchResult(searchResult.GetComponent<FindRidersSearchResultScript>(), searchResults[i],
					i % 2 == 0);
				displayedSearchResults.Add(searchResults[i].ID, searchResult);
			}

			UpdateHeight(searchResults.Count);
		}

		/// <summary>
		/// Search through all the riders.
		/// </summary>
		/// <param name="keyword">Keyword.</param>
		private List<IRouteRider> SearchRiders(string keyword)
		{
			List<IRouteRider> riders = trainingController.GetAllRouteRiders(false);
			// The main rider is removed from the list before filtering, so the user never finds
			// themself.
			riders.Remove(trainingController.MainRider);
			return
			(
				riders
					.Where(r => r.Name.ToLower().Contains(keyword.ToLower()))
					.Take(SearchResultsLimit)
			).ToList();
		}

		/// <summary>
		/// Remove all the displayed search results with IDs that can not be found among the new search results.
		/// </summary>
		/// <param name="searchResults">List of new search results.</param>
		private void CheckRemoveDisplayedResults(List<IRouteRider> searchResults)
		{
			List<int> toRemove = new List<int>();

			foreach (var displayed in displayedSearchResults)
				if (searchResults.All(r => r.ID != displayed.Key))
					toRemove.Add(displayed.Key);


			toRemove.ForEach(key =>
			{
				Destroy(displayedSearchResults[key]);
				displayedSearchResults.Remove(key);
			});
		}

		/// <summary>
		/// Sets search result in the found riders.
		/// </summary>
		/// <param name="script">Script.</param>
		/// <param name="rider">Rider.</param>
		/// <param name="useDarkBackground">If set to <c>true</c> use dark background.</param>
		private void SetSearchResult(FindRidersSearchResultScript script, IRouteRider rider, bool useDarkBackground)
		{
			script.RiderId = rider.ID;
			script.RiderName.text = rider.Name;
			script.LoadAvatar(rider.UserID);
			script.AvatarBackground.color = rider.Color;

			var distanceParts = VTUnits.FormatDistanceParts(rider.RouteDistance,
				settingsController.Settings.UnitSystem);

			script.RiderRouteDistance.text = distanceParts[0];
			script.RouteDistanceUnits.text = distanceParts[1];

			var backgroundColor = script.Background.color;
			backgroundColor.a = useDarkBackground
				? VTColor.DarkItemOpacity
				: VTColor.LightItemOpacity;
			script.Background.color = backgroundColor;

			// Set follow action called when clicked on node in found riders
			script.FollowRiderAction = FollowRider;
		}

		/// <summary>
		/// Follow the rider with the given id.
		/// </summary>
		/// <param name="riderId">Rider identifier.</param>
		private void FollowRider(int riderId)
		{
			var followedRider =
				trainingController.GetAllRouteRiders(false)
					.SingleOrDefault(r => r.ID == riderId);

			if (followedRider == null) return;

			// Following a rider moves the main rider to that rider's route distance.
			trainingController.MainRider.RouteDistance = followedRider.RouteDistance;

			menuScript.Hide();
		}

		/// <summary>
		/// Change the height of the search results panel in aspect of the current number of search results.
		/// </summary>
		/// <param name="numberOfResults">Number of results.</param>
		private void UpdateHeight(int numberOfResults)
		{
			var panelRectTransform = panel.GetComponent<RectTransform>();
			var size = panelRectTransform.sizeDelta;
			// For example, 3 results give 3 * 44 + 75 + 30 = 237.
			size.y = numberOfResults * resultHeight + topPadding + bottomPadding;
			panelRectTransform.sizeDelta = size;
		}

		public override void SetPhoneSize()
		{
			var phonePosition = GetComponent<RectTransform>().anchoredPosition;
			// On phones the panel is pinned 10 units below its anchor.
			phonePosition.y = -10;
			GetComponent<RectTransform>().anchoredPosition = phonePosition;
		}
	}
}
