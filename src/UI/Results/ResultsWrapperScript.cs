/*
 * Once the training controller reports Initialized, enables exactly one results dialog on this
 * object: the online race one when OnlineRace is set, otherwise the route one. Destroy forwards to
 * both dialogs.
 */
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;
namespace Assets.Scripts.UI.Results
{
    public class ResultsWrapperScript : MonoBehaviour
    {
        public RouteTrainingController trainingController;
        /// <summary>
        /// Set after the first decision so that Update stops re-checking the controller.
        /// </summary>
        private bool chosen;

        private void Start()
        {
            chosen = false;
        }

        private void Update()
        {
            if (chosen)
            {
                return;
            }

            if (trainingController.Initialized)
            {
                GetComponent<RouteResultsDialogScript>().enabled = !trainingController.OnlineRace;
                GetComponent<OnlineRaceResultsDialogScript>().enabled = trainingController.OnlineRace;
                chosen = true;
            }
        }

        /// <summary>
        /// Both dialogs are reset whichever one was enabled.
        /// </summary>
        public void Destroy()
        {
            GetComponent<RouteResultsDialogScript>().Destroy();
            GetComponent<OnlineRaceResultsDialogScript>().Destroy();
        }
    }
}
