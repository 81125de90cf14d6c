// Stands in for XNA 4.0's Microsoft.Xna.Framework.GameTime.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Has no IsRunningSlowly, which XNA's GameTime has.
    /// </summary>
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; set; }

        public TimeSpan ElapsedGameTime { get; set; }
    }
}
