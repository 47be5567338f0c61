namespace Assets.Scripts.Trainings
{
    public enum TrainingState { NeverStarted, Prepared, Running, Paused, Finished }

    public enum TrainingType { Route, OnlineRace, WarmUp, CoolDown }

    /// <summary>
    /// State of one training (warm-up, main ride or cool-down) and its timer. The controllers move
    /// it: NeverStarted (or Prepared) -> Start -> Running <-> Pause/Resume -> Finish.
    /// Calls that do not fit the current state are ignored.
    /// </summary>
    public class Training
    {
        public delegate void StateChangedEvent();

        /// <summary>
        /// Raised after every state change; the timer already holds the new state.
        /// </summary>
        public event StateChangedEvent OnStateChanged;

        public TrainingState State { get; private set; } = TrainingState.NeverStarted;
        public TrainingTimer Timer { get; } = new TrainingTimer();

        /// <summary>
        /// Ready to start and not started yet.
        /// </summary>
        public bool IsPrepared { get { return State == TrainingState.NeverStarted || State == TrainingState.Prepared; } }
        public bool IsRunning { get { return State == TrainingState.Running; } }
        public bool IsPaused { get { return State == TrainingState.Paused; } }
        public bool IsFinished { get { return State == TrainingState.Finished; } }
        /// <summary>
        /// Started and not finished: running or paused.
        /// </summary>
        public bool InProgress { get { return IsRunning || IsPaused; } }

        /// <summary>
        /// Seconds since the start, pauses included; 0 before the start, frozen at the finish.
        /// </summary>
        public double TotalTime { get { return Timer.Total; } }
        /// <summary>
        /// Seconds of running, pauses left out.
        /// </summary>
        public double RunningTime { get { return Timer.ElapsedAtTotal(Timer.Total); } }

        /// <summary>
        /// NeverStarted or Prepared -> Running; the timer starts at zero.
        /// </summary>
        public void Start()
        {
            if (IsPrepared)
            {
                Timer.Start();
                SetState(TrainingState.Running);
            }
        }

        public void Pause()
        {
            if (IsRunning)
            {
                Timer.ToggleRunning();
                SetState(TrainingState.Paused);
            }
        }

        public void Resume()
        {
            if (IsPaused)
            {
                Timer.ToggleRunning();
                SetState(TrainingState.Running);
            }
        }

        /// <summary>
        /// Any state but Finished -> Finished; the timer stops (a training never started keeps 0).
        /// </summary>
        public void Finish()
        {
            if (!IsFinished)
            {
                Timer.Finish();
                SetState(TrainingState.Finished);
            }
        }

        /// <summary>
        /// Back to NeverStarted with a cleared timer.
        /// </summary>
        public void Reset()
        {
            if (State != TrainingState.NeverStarted)
            {
                Timer.Reset();
                SetState(TrainingState.NeverStarted);
            }
        }

        private void SetState(TrainingState state)
        {
            State = state;
            OnStateChanged?.Invoke();
        }
    }
}
