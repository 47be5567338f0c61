/*
 * Shows a countdown in a UI text and raises an event when it reaches zero. StartCountdown stores
 * the interval and a UTC start time, then each frame Update works out the remaining seconds and
 * shows them rounded up. At zero it shows the start text, clears the start time, invokes the
 * finished event and hides the object a second later. A start time of DateTime.MinValue means no
 * countdown is running, and CancelCountdown resets it and hides the dialog at once.
 */
using System;
using Assets.Scripts.Utils.Log;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    /// <summary>
    /// Dialog, der einen Countdown bis zum Rennstart anzeigt
    /// </summary>
    public class StartRaceCountdownDialogScript : MonoBehaviourWithLog
    {
        private const string startText = "GO!";

        public StartRaceCountdownFinished countdownFinishedEvent;

        public Text countdownText;

        private float interval;

        private DateTime startTime = DateTime.MinValue;

        public bool CountdownRunning
        {
            get { return startTime != DateTime.MinValue; }
        }

        public void StartCountdown(float interval)
        {
            this.interval = interval;
            startTime = DateTime.UtcNow;
            logger.Info("countdown started");
        }

        public void CancelCountdown()
        {
            startTime = DateTime.MinValue;
            HideDialog();
        }

        private void Update()
        {
            double secondsToStart = SecondsToStart();
            if (double.IsNaN(secondsToStart))
            {
                return;
            }

            if (secondsToStart > 0d)
            {
                // Rounded up, so with interval 3 and 0.2 s elapsed (2.8 left) the text shows 3,
                // and it shows 1 until zero is reached.
                countdownText.text = ((int)Math.Ceiling(secondsToStart)).ToString();
                return;
            }

            logger.Info("Countdown ended");
            countdownText.text = startText;
            // Cleared before the event so the next frame sees NaN and the event is not raised
            // again.
            startTime = DateTime.MinValue;
            countdownFinishedEvent.Invoke();
            // Dialog nach 1s ausblenden
            Invoke("HideDialog", 1f);
        }

        private void HideDialog()
        {
            gameObject.SetActive(false);
        }

        private double SecondsToStart()
        {
            if (startTime == DateTime.MinValue)
            {
                return double.NaN;
            }

            double elapsed = DateTime.UtcNow.Subtract(startTime).TotalSeconds;
            return interval - elapsed;
        }
    }
}
