using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.Map
{
    // Plain until the map issue fills it: it draws no map yet, it only shows and hides its object.
    /// <summary>
    /// The map view of the route, made by the route training controller from its map prefab.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// True while the map's object is shown.
        /// </summary>
        public bool IsActive { get { return gameObject.activeSelf; } }

        /// <summary>
        /// True while the map is shown as the secondary view.
        /// </summary>
        public bool SecondaryViewMode { get; set; }

        /// <summary>
        /// Binds the map to the training's route.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController)
        {
        }

        /// <summary>
        /// Shows or hides the map.
        /// </summary>
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
