/*
 * Holds one player's control values; Reset sets throttle, both brakes and steering to zero.
 */
namespace AI
{
    public class AIPlayerOutput
    {
        public void Reset()
        {
            Throttle = 0.0f;
            FootBrake = 0.0f;
            HandBrake = 0.0f;
            Steer = 0.0f;
        }

        public float Throttle;
        public float FootBrake;
        public float HandBrake;
        public float Steer;
    }
}
