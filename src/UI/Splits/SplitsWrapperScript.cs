/*
 * Once the training controller reports Initialized, chooses which split panel runs. The online
 * race panel runs for online races, and the standard one runs only in race mode outside online
 * races, so with neither, no panel is enabled. The choice is logged, and Destroy forwards to both
 * panels.
 */
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Log;
using UnityEngine;

namespace Assets.Scripts.UI.Splits
{
    public class SplitsWrapperScript : MonoBehaviourWithLog
    {
        public RouteTrainingController trainingController;
        /// <summary>
        /// Set after the single decision so that later Update calls return at once.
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
                GetComponent<OnlineRaceSplitsScript>().enabled = trainingController.OnlineRace;
                GetComponent<SplitsScript>().enabled = !trainingController.OnlineRace 
                                                       && trainingController.RaceMode;
                logger.Info($"Setting splits: online race = {trainingController.OnlineRace}, racemode = {trainingController.RaceMode}");
                chosen = true;
            }
        }

        /// <summary>
        /// Both panels are reset whichever one was enabled.
        /// </summary>
        public void Destroy()
        {
            GetComponent<OnlineRaceSplitsScript>().Destroy();
            GetComponent<SplitsScript>().Destroy();
        }
    }
}
