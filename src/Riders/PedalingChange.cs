/*
 * An immutable record of one pedaling event: which kind of change fired, and whether the rider was
 * pedaling when it fired.
 */
namespace Assets.Scripts.Riders
{
    public class PedalingChange
    {
        public PedalingChangeType ChangeType { get; private set; }
        public bool IsPedaling { get; private set; }

        public PedalingChange(PedalingChangeType changeType, bool isPedaling)
        {
            ChangeType = changeType;
            IsPedaling = isPedaling;
        }
    }
}
