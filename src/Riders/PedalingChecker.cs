/*
 * Tracks whether a rider is pedaling and reports auto-resume, auto-pause and auto-stop events.
 * Each event is reported at most once per pedaling or non-pedaling spell. Callers call
 * CheckPedaling or CheckNotPedaling on each sample. The first call after a switch only records the
 * start time and returns null. A pedaling spell is timed with wall-clock DateTime, while a
 * non-pedaling spell is timed with training time in seconds.
 */
using System;

namespace Assets.Scripts.Riders
{
    public class PedalingChecker
    {
        public bool IsPedaling { get; private set; }

        private const float AutoPauseTime = 3f;
        private const float AutoStopTime = 7200f;

        private DateTime pedalingStartTime = DateTime.Now;
        private double notPedalingTrainingTime;

        private PedalingChangeType lastChangeType;

        public PedalingChange CheckPedaling(DateTime time)
        {
            if (!IsPedaling)
            {
                IsPedaling = true;
                lastChangeType = PedalingChangeType.None;
                pedalingStartTime = time;

                return null;
            }

            if (lastChangeType == PedalingChangeType.AutoResume)
            {
                return null;
            }

            // Auto-resume fires once pedaling has lasted 3 s. A spell started at t and checked at
            // t+3 s returns AutoResume, and later checks return null.
            if (time - pedalingStartTime >= TimeSpan.FromSeconds(AutoPauseTime))
            {
                return CreateChange(PedalingChangeType.AutoResume);
            }

            return null;
        }

        public PedalingChange CheckNotPedaling(double trainingTime)
        {
            if (IsPedaling)
            {
                IsPedaling = false;
                lastChangeType = PedalingChangeType.None;
                notPedalingTrainingTime = trainingTime;

                return null;
            }

            if (lastChangeType == PedalingChangeType.AutoStop)
            {
                return null;
            }

            // For example, if pedaling stopped at training time 100 and it is now 104, the gap is
            // 4 s, which is enough for AutoPause.
            TimeSpan timeSinceLastPedaling = TimeSpan.FromSeconds(trainingTime - notPedalingTrainingTime);

            // AutoStop is checked before the AutoPause guard, so a paused rider is still stopped
            // after 7200 s. Once AutoStop has fired, nothing more is reported.
            if (timeSinceLastPedaling >= TimeSpan.FromSeconds(AutoStopTime))
            {
                return CreateChange(PedalingChangeType.AutoStop);
            }

            if (lastChangeType == PedalingChangeType.AutoPause)
            {
                return null;
            }

            if (timeSinceLastPedaling >= TimeSpan.FromSeconds(AutoPauseTime))
            {
                return CreateChange(PedalingChangeType.AutoPause);
            }

            return null;
        }

        public PedalingChange CreateChange(PedalingChangeType changeType)
        {
            // Recording the change type here is what stops the same event from firing again on the
            // next check.
            lastChangeType = changeType;
            return new PedalingChange(changeType, IsPedaling);
        }

    }
}
