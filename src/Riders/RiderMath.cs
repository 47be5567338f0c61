/*
 * Finds the speed in m/s at which a modelled power demand reaches a given power. It steps up in
 * 0.1 m/s increments until the sum of gravity, rolling resistance and aerodynamic drag reaches the
 * target. The result is the first step at or above the target. For example, 80 kg on a flat road
 * needs about 270 W at 10 m/s (60 rolling plus 210 aero).
 */
using MPCommon.Messages;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public enum Sex { Male, Female };

    public static class RiderMath
    {
        private const double DragFactor = .21;
        private const double g = 9.81;
        private const double Coef_RR = 0.007;
        private const double RR_double_speed = 100.0; // The rolling resistance doubles at this speed (m/s)

        public static double Speed(double power, double slope, double weight)
        {
            var speed = 0.0; // m/s
            double powerAtSpeed = 0;
            // On a flat or uphill road the search starts at 0 m/s, so zero power returns 0. A
            // downhill starts at 0.1 m/s, so it returns at least that. There the negative gravity
            // term lowers the demand, and the loop climbs until drag makes up for it.
            if (slope >= 0) {
                while (powerAtSpeed < power)
                {
                    speed += 0.1; // m/s
                    var pGravity = weight * g * slope * speed;
                    var pRr = Coef_RR * ((1 + (speed / RR_double_speed))) * weight * speed * g;
                    var pAero = DragFactor * (speed * speed * speed);
                    powerAtSpeed = pGravity + pRr + pAero;
                }
            } else {
                speed = 0.1; // m/s
                var pGravity = weight * g * slope * speed;
                var pRr = Coef_RR * ((1 + (speed / RR_double_speed))) * weight * speed * g;
                var pAero = DragFactor * (speed * speed * speed);
                powerAtSpeed = pGravity + pRr + pAero;
                while (powerAtSpeed < power)
                {
                    speed += 0.1; // m/s
                    pGravity = weight * g * slope * speed;
                    pRr = Coef_RR * ((1 + (speed / RR_double_speed))) * weight * speed * g;
                    pAero = DragFactor * (speed * speed * speed);
                    powerAtSpeed = pGravity + pRr + pAero;
                }
            }
            return speed;
        }
    }
}
