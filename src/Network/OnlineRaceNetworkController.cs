using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Trainings.Controllers;
using MPCommon.Messages;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Network controller of an online race: places the racers by the race clock, reports the main
    /// rider's split times and keeps every racer's results at each split.
    /// </summary>
    public class OnlineRaceNetworkController : NetworkController
    {
        private readonly Dictionary<int, List<SplitTime>> splitTimes = new Dictionary<int, List<SplitTime>>();
        private int reportedSplits;

        public OnlineRaceNetworkController(RouteTrainingController trainingController) : base(trainingController)
        {
        }

        /// <summary>
        /// Raised with the split index and its results when the server sends new ones.
        /// </summary>
        public event Action<int, List<UserSplitResult>> onSplitDataChanged;

        /// <summary>
        /// The race time of the main rider's runtime data.
        /// </summary>
        protected override int DataTime { get { return (int)(trainingController.OnlineRaceTime * 1000); } }

        public override void Update()
        {
            base.Update();
            ReportSplits();
        }

        /// <summary>
        /// Once the race ride has started, each split the main rider reaches is reported with the race time.
        /// </summary>
        private void ReportSplits()
        {
            SplitResult[] splits = trainingController.Splits;
            if (!Joined || splits == null || !(trainingController.Training.IsRunning || trainingController.Training.IsFinished))
            {
                return;
            }
            while (reportedSplits < splits.Length && trainingController.MainRider.RouteDistance >= splits[reportedSplits].distance)
            {
                Send(new Message { Type = MessageType.Split, Split = new SplitTime { SplitIndex = reportedSplits, Time = trainingController.OnlineRaceTime } });
                reportedSplits++;
            }
        }

        protected override void Handle(Message message)
        {
            if (message.Type == MessageType.Splits)
            {
                int splitIndex = message.Results[0].SplitIndex;
                splitTimes[splitIndex] = message.Results;
                onSplitDataChanged?.Invoke(splitIndex, GetSplitResults(splitIndex));
            }
            else
            {
                base.Handle(message);
            }
        }

        protected override void UpdateNetRider(RouteNetRider rider, RiderRuntimeData data)
        {
            rider.UpdateWithNetworkOnlineRaceData(data, trainingController.OnlineRaceStartUTC.Value);
        }

        /// <summary>
        /// The results known so far at the split with that index, fastest first, as a new list.
        /// </summary>
        public List<UserSplitResult> GetSplitResults(int splitIndex)
        {
            if (!splitTimes.TryGetValue(splitIndex, out List<SplitTime> times))
            {
                return new List<UserSplitResult>();
            }
            return times.Select((t, i) => new UserSplitResult(t.UserId, t.Username, t.Time, i + 1, t.UserId == trainingController.MainRider.UserID)).ToList();
        }
    }
}
