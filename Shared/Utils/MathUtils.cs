/*
 * Brings angles into range by stepping whole turns, and converts speeds between m/s and km/h and
 * angular speeds between rad/s and RPM.
 */
using Microsoft.Xna.Framework;

namespace Shared.Utils {
    public class MathUtils {

        public static float ClampAngleToPositive(float angle) {
            // The result lands in [0, 2π]; for example, -π/2 becomes 3π/2, and 2π itself stays 2π.
            for (; angle < 0; angle += MathHelper.TwoPi) {}
            for (; angle > MathHelper.TwoPi; angle -= MathHelper.TwoPi) {}

            return angle;
        }

        public static float ClampAngleToOneLoop(float angle) {
            // The sign is kept and values end within [-2π, 2π], so -3π becomes -π.
            for (; angle < -MathHelper.TwoPi; angle += MathHelper.TwoPi) {}
            for (; angle > MathHelper.TwoPi;  angle -= MathHelper.TwoPi) { }

            return angle;
        }

        public static float ToKmh(float velInMs) {
            return 3.6f * velInMs;
        }

        public static float ToMs(float velInKmh) {
            return (1 / 3.6f) * velInKmh;
        }

        public static float ToRPM(float angVelInRadiansSec) {
            float rpm = angVelInRadiansSec * (60 / MathHelper.TwoPi);
            return rpm;
        }

        public static float ToRadiansPerSec(float rpm) {
            float vel = rpm * (MathHelper.TwoPi / 60);
            return vel;
        }
    }
}
