/*
 * Drives one PedalingChecker through an idle, resume and idle sequence, and checks that each
 * change is reported once, when its threshold is reached, with null returned otherwise.
 */
using System;
using Assets.Scripts.Riders;
using Xunit;

namespace Training.Tests.Core
{
    public class PedalingCheckerTests
    {
        [Fact]
        public void PauseAfterThreeIdleSecondsResumeAfterThreePedalingSecondsStopAfterTwoHours()
        {
            var checker = new PedalingChecker();
            var t0 = new DateTime(2026, 1, 1, 10, 0, 0);

            // Idle starts at second 10, so the pause comes at 13 and not at 12.9, and later idle
            // calls return null.
            Assert.Null(checker.CheckPedaling(t0));
            Assert.Null(checker.CheckNotPedaling(10));
            Assert.Null(checker.CheckNotPedaling(12.9));
            var pause = checker.CheckNotPedaling(13);
            Assert.Equal(PedalingChangeType.AutoPause, pause.ChangeType);
            Assert.False(pause.IsPedaling);
            Assert.Null(checker.CheckNotPedaling(20));

            // Pedaling starts at t0 + 100 s, so the resume comes exactly 3 s later, at t0 + 103.
            Assert.Null(checker.CheckPedaling(t0.AddSeconds(100)));
            Assert.Null(checker.CheckPedaling(t0.AddSeconds(102.9)));
            var resume = checker.CheckPedaling(t0.AddSeconds(103));
            Assert.Equal(PedalingChangeType.AutoResume, resume.ChangeType);
            Assert.True(resume.IsPedaling);
            Assert.Null(checker.CheckPedaling(t0.AddSeconds(200)));

            // Idle from 30 gives a pause at 33 and a stop at 7230, which is 30 plus the 7200 s of
            // two hours.
            Assert.Null(checker.CheckNotPedaling(30));
            Assert.Equal(PedalingChangeType.AutoPause, checker.CheckNotPedaling(33).ChangeType);
            // The stop still comes after a pause was sent, and only once.
            Assert.Equal(PedalingChangeType.AutoStop, checker.CheckNotPedaling(7230).ChangeType);
            Assert.Null(checker.CheckNotPedaling(8000));
        }
    }
}
