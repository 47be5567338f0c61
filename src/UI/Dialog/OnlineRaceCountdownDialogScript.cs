/*
 * Countdown dialog for an online race. Each frame it counts down to the route controller's race
 * start time. Once that time is reached, it finishes the current ride, starts the route ride and
 * hides itself.
 */
using System;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Formatters;
using MPCommon;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class OnlineRaceCountdownDialogScript : TrainingDialogScript
    {
        public Text CountDownText;

        public RouteTrainingController routeTrainingController;
        private bool started;

        protected override void Update()
        {
            // StartTraining is called on every frame the training isn't running, so it keeps being
            // called until IsRunning turns true.
            started = trainingController.Training.IsRunning;
            if (!started)
            {
                StartTraining();
            }

            base.Update();

            if(routeTrainingController.OnlineRaceStartUTC.HasValue)
            {
                var timeToStart = TimeSpan.FromSeconds(routeTrainingController.OnlineRaceStartUTC.Value.Subtract(UtcTimeSource.Now).TotalSeconds);
                // One second is added before formatting, so with 0.4 s left the formatter receives
                // 1.4.
                this.CountDownText.text = TimeFormatter.Format(timeToStart.TotalSeconds + 1, TimeFormat.Style1);

                if (timeToStart.TotalSeconds <= 0)
                {
                    trainingController.FinishRide();
                    routeTrainingController.StartRide();
                    gameObject.SetActive(false);
                    return;
                }
            }
            else
            {
                // With no start time set, this error is logged on every frame and the dialog never
                // closes itself.
                logger.Error($"Online Race start time not set in RouteTrainingController, RouteTrainingController.OnlineRace={routeTrainingController.OnlineRace}");
            }
        }
    }
}
