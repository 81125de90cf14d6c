/*
 * Keeps one SkidMarkWheelInfo for each of a car's four wheels. Each frame, Update turns the shared
 * SkidMarksPlayerInput into per-wheel calls that pass finished marks into the buffer. Render then
 * draws each wheel's strip that is still being built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Shared.Physics;

namespace PlayerLogic
{
    public class SkidMarksPlayerState
    {
        private SkidMarkWheelInfo[] wheelsInfo;

        public SkidMarksPlayerState()
        {
            wheelsInfo = new SkidMarkWheelInfo[4];
            for (int i = 0; i < 4; i++)
                wheelsInfo[i] = new SkidMarkWheelInfo();
        }

        public void Update(float deltaTime, SkidMarksPlayerInput input, SkidMarkBuffer buffer)
        {
            for (int i = 0; i < 4; i++)
            {
                // True maps to 2.0, which is above the 1.25 minimum sliding strength, so it starts
                // or continues a mark. False maps to 0.0, which ends the mark.
                float sliding = input.wheelsSliding[i] ? 2.0f : 0.0f;
                Matrix orientation = input.orientation;
                // Every wheel shares the car orientation; only the translation is per wheel, so
                // all marks are widened along the same sideways axis of the car.
                orientation.Translation = input.wheelsPos[i];
                bool valid = input.wheelsValid[i];

                wheelsInfo[i].Update(deltaTime, sliding, orientation, buffer, valid);
            }
        }

        public void Render(GraphicsDevice graphics)
        {
            for (int i = 0; i < 4; i++)
                wheelsInfo[i].Render(graphics);
        }
    }
}
