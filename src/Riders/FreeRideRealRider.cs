/*
 * A real rider for free rides that carries an adjustable power resistance, which is reset to the
 * default of 100 each time the rider is initialized.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;

namespace Assets.Scripts.Riders
{
    public class FreeRideRealRider : RealRider, IFreeRideRider
    {
        public const float DefaultPowerResistance = 100f;
        
        public float PowerResistance { get; set; }

        public FreeRideRealRider(int userID) : base(userID)
        {
        }

        public FreeRideRealRider(AddRiderData data) : base(data)
        {
        }

        public override void Initialize(Training training)
        {
            base.Initialize(training);
            // Set after base.Initialize, so any resistance assigned before Initialize is replaced
            // by the default.
            PowerResistance = DefaultPowerResistance;
        }
    }
}
