/*
 * Draws a debug overlay of a car's physics state: grip ellipses and ground forces for each wheel,
 * a scaled top view with wheel velocities and spin bars, speed and driver input bars, slip curves
 * for one chosen wheel, and engine, drifting and gearbox readouts. DebugRender is the single entry
 * point. It reads Vehicle once and passes it to each private Draw method along with a fixed offset
 * in normalised screen units. Each method builds its layout from the shared size constants and
 * turns positions into pixels through ConvertToScreenSpaceStretched. Some text rows step by fixed
 * pixel amounts instead. Nothing is kept between calls, so every frame shows the car's current
 * values.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Shared.Graphics;
using Shared.Utils;
using MathUtils = Shared.Utils.MathUtils;

namespace Shared.Physics
{
    public class TelemetryHud
    {
        /// <summary>
        /// Layout sizes in normalised screen units. widthBetweenBars is the horizontal step between
        /// neighbouring bars, and the top view also reuses it as a text offset and as a bar size.
        /// </summary>
        private const float widthBetweenBars = 0.1f;
        private const float textHeight      = 0.025f;
        private const float barHeight       = 0.2f;
        private const float barWidth        = 0.05f;

        /// <summary>
        /// Can be replaced or set to null after construction, and DebugRender checks it on every
        /// call.
        /// </summary>
        public CarObject Vehicle { get; set; }

        /// <summary>
        /// Selects which wheel's slip curves DrawSlipGraphs plots. It is not range checked here, so
        /// it must be a valid index into the car's wheel list.
        /// </summary>
        public int WheelGraphsIndex { get; set; }
        
        public TelemetryHud(CarObject car)
        {
            Vehicle = car;
        }
    
        /// <summary>
        /// Call order only decides draw order. Each section has its own hard-coded offset, so
        /// moving a section on screen means editing its offset here.
        /// </summary>
        public void DebugRender(DrawHelper drawer)
        {

            var car = Vehicle;
            // A null vehicle produces a text line instead of an exception.
            if (car == null)
            {
                drawer.DrawTextLine("Invalid car object (null) in Telemetry HUD");
                return;
            }

            DrawWheelFrictionEllipses(drawer, car, new Vector2(0.15f, 0.1f));

            DrawCarWithWheels(drawer, car, new Vector2(0.0f, 0.65f));

            DrawBasicTelemetry(drawer, car, new Vector2(0.45f, 0.01f));
            DrawInputs(drawer, car, new Vector2(0.8f, 0.01f));

            DrawSlipGraphs(drawer, car, new Vector2(0.55f, 0.7f));

            DrawEngineTelemetry(drawer, car, new Vector2(1.3f, 0.05f));
            DrawDriftingTelemetry(drawer, car, new Vector2(1.3f, 0.35f));
            DrawGearBoxTelemetry(drawer, car, new Vector2(1.3f, 0.7f));
        }

        /// <summary>
        /// For each wheel on the floor, draws an ellipse whose longer radius is 0.075 and whose
        /// other radius keeps the ratio of side grip to longitudinal grip. It then draws the ground
        /// force arrows before and after limiting, scaled by the same factor so they can be
        /// compared against the ellipse.
        /// </summary>
        private void DrawWheelFrictionEllipses(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            // There are only four slots, indexed by wheel order, so the car must not have more
            // than four wheels.
            var wheelOffsets = new Vector2[]
            {
                new Vector2(0.17f, 0.22f),
                new Vector2(0.17f, 0.0f),
                new Vector2(0.0f, 0.22f),
                new Vector2(0.0f, 0.0f),
            };

            var numWheels = car.Car.Wheels.Count;
            for (int i = 0; i < numWheels; ++i)
            {
                var wheel = car.Car.Wheels[i];

                // An airborne wheel gets a small red circle and skips the ellipse, the arrows and
                // the text.
                if (!wheel.OnFloor)
                {
                    var center = wheelOffsets[i] + offset;
                    drawer.Draw2DCircle(center, 0.01875f, 16, Color.Red);
                    continue;
                }


                var rLong = wheel.LongitudinalGrip;
                var rSide = wheel.SideGrip;

                float xRadius, yRadius, s;
                
                // Example: rLong 2 and rSide 1 give s 0.0375, yRadius 0.075 and xRadius 0.0375.
                // Since the radii equal s times each grip, a force whose components equal the
                // grips lands on the ellipse edge.
                if (rLong >= rSide)
                {
                    s = 0.075f / rLong;
                    yRadius = 0.075f;
                    xRadius = 0.075f * rSide / rLong;
                }
                else
                {
                    s = 0.075f / rSide;
                    xRadius = 0.075f;
                    yRadius = 0.075f * rLong / rSide;
                }
                

                var center2d = wheelOffsets[i] + offset;
                drawer.Draw2DEllipse(center2d, Vector2.UnitY, xRadius, yRadius, 16, new Color(0.5f, 0.5f, 0.5f));

                // The label comes from casting the loop index to RacingCar.WheelId, so wheel list
                // order must match that enum's order.
                var wheelName = ((RacingCar.WheelId)i).ToString();
                var tp = wheelOffsets[i] + new Vector2(-0.05f, 0.075f) + offset;
                tp = drawer.ConvertToScreenSpaceStretched(tp);
                drawer.DrawShadowText(new PosText2DDesc(tp, wheelName, Color.White));

                var beforeLimiting = s * wheel.GroundForceBeforeLimiting;
                // Y is flipped because HUD Y grows downward (labels sit near 0 and lower sections
                // at larger Y), so a positive Y force points up.
                beforeLimiting.Y = -beforeLimiting.Y;
                drawer.DrawArrow(center2d, center2d + beforeLimiting, Color.Green);

                var groundForce = s * wheel.GroundForce;
                groundForce.Y = -groundForce.Y;
                drawer.DrawArrow(center2d, center2d + groundForce, Color.Red);


                // The first line shows the grips with X as side and Y as longitudinal, matching
                // the ellipse axes, and the second shows the limited ground force. tp is already
                // in pixels, so the 12 and 24 offsets are pixel rows.
                var valuesText = string.Format("X: {0:0.#}, Y: {1:0.#}", rSide, rLong);
                drawer.DrawShadowText(new PosText2DDesc(tp + new Vector2(0.0f, 12.0f), valuesText));
                valuesText = string.Format("X: {0:0.#}, Y: {1:0.#}", wheel.GroundForce.X, wheel.GroundForce.Y);
                drawer.DrawShadowText(new PosText2DDesc(tp + new Vector2(0.0f, 24.0f), valuesText));

            }
        }

        /// <summary>
        /// Draws a top view fitted into a 0.25 by 0.25 box, with X stretched by the viewport aspect
        /// ratio. It shows the chassis outline coloured by car state, each wheel as a steered line
        /// with a ground velocity arrow and a spin bar, and the car's velocity as an arrow from the
        /// centre.
        /// </summary>
        private void DrawCarWithWheels(DrawHelper drawer, CarObject car, Vector2 offset)
        {             
            const float maxX = 0.25f;
            const float maxY = 0.25f;
            
            float sx = maxX * drawer.ViewportAspectRatio;
            float sy = maxY;

            Vector3 dims0, dims1;
            car.Car.Chassis.GetDims(out dims0, out dims1);

            Vector2 scale;
            float x = dims1.X - dims0.X;
            float y = dims1.Z - dims0.Z;

            // The longer of the chassis X and Z extents sets the scale. Example with aspect ratio
            // 1: an X extent of 2 and a Z extent of 4 give a scale of 0.0625 on both axes, x 0.125
            // and y 0.25.
            if (y > x)
            {
                scale.X = sx / y;
                scale.Y = sy / y;
                x = sy * x / y;
                y = sx;
            }
            else
            {
                scale.X = sx / x;
                scale.Y = sy / x;
                y = sx * y / x;
                x = sy;
            }


            var textTl = offset + new Vector2(widthBetweenBars, -0.05f);
            textTl = drawer.ConvertToScreenSpaceStretched(textTl);
            drawer.DrawShadowText(new PosText2DDesc(textTl, "Top View and Velocities"));

            var wheelNotOn = new Color(0.25f, 0.25f, 0.25f);
            var wheelDriving = Color.Blue;
            var wheelDrifting = Color.Pink;
            var wheelInAir = Color.Green;

            // The outline reuses the wheel colours: pink when drifting, green in the air, grey
            // otherwise.
            Color chassisColor;
            if (car.Car.State == RacingCar.CarState.Drifting) chassisColor = wheelDrifting; 
            else if (car.Car.State == RacingCar.CarState.InAir) chassisColor = wheelInAir; 
            else chassisColor = new Color(0.5f, 0.5f, 0.5f); ;
            
            
            Vector2 centre = new Vector2(0.5f * sx, 0.5f * sy) + offset;

            Vector2[] corners =
            {
                new Vector2(-0.5f * x, -0.5f * y) + centre,
                new Vector2(+0.5f * x, -0.5f * y) + centre,
                new Vector2(+0.5f * x, +0.5f * y) + centre,
                new Vector2(-0.5f * x, +0.5f * y) + centre,
            };
            
            // (j + 1) % 4 joins the last corner back to the first, which closes the outline.
            for (var j = 0; j < 4; ++j)
            {
                drawer.DrawLine(corners[j], corners[(j + 1) % 4], chassisColor);
            }


            foreach (var wheel in car.Car.Wheels)
            {
                
                // Chassis -Z maps to screen X and chassis -X maps to screen Y, at the outline's
                // scale. The wheel is drawn as a line twice its scaled radius long along its
                // steered forward direction.
                var pwInLS = new Vector2(-wheel.Pos.Z * scale.X, -wheel.Pos.X * scale.Y) + centre;
                var r = wheel.Radius * scale.Y;
                var fwdInLsWheel = new Vector3(0, 0, -1);

                // Rotating local forward (0,0,-1) about the wheel's up axis by the steer angle
                // gives the steered direction, and its X and Z become the 2D direction. leftInLs
                // is that direction turned by 90 degrees.
                var tr = Matrix.CreateFromAxisAngle(wheel.LocalAxisUp, wheel.SteerAngle);
                var fwdInLs = Vector3.Transform(fwdInLsWheel, tr);
                var fwdInLs2 = new Vector2(fwdInLs.X, fwdInLs.Z);
                var leftInLs = new Vector2(-fwdInLs2.Y, fwdInLs2.X);

                Color c;
                // Colour priority: in the air is green, then sliding is pink, then positive drive
                // torque is blue, otherwise dark grey.
                if (wheel.OnFloor)
                {
                    if (wheel.IsSliding) c = wheelDrifting;
                    else c = (wheel.DriveTorque > 0.0f) ? wheelDriving : wheelNotOn;
                }
                else
                {
                    c = wheelInAir;
                }

                drawer.DrawLine(pwInLS - fwdInLs2 * r, pwInLS + fwdInLs2 * r, c);

                var wheelVelocity = wheel.WheelVelocity;
                // Wheel velocity is split into its ground forward and left parts, then rebuilt
                // along the 2D forward and left directions at 0.0025 screen units per velocity
                // unit.
                var lng = Vector3.Dot(wheelVelocity, wheel.GroundFwd);
                var side = Vector3.Dot(wheelVelocity, wheel.GroundLeft);

                

                var groundVelLs2 = (side * 0.0025f * leftInLs) + (lng * 0.0025f * fwdInLs2);

                drawer.DrawArrow(pwInLS, pwInLS + groundVelLs2, Color.Green);

                // Spin bars for wheels with negative Z go one widthBetweenBars to the right of the
                // wheel, and the others go the same distance to the left.
                var velSign = (wheel.Pos.Z < 0) ? 1.0f : -1.0f;


                Vector2 size = new Vector2(textHeight, widthBetweenBars);
                Vector2 textPos = pwInLS + new Vector2(velSign * widthBetweenBars, -0.25f * size.Y);
                
                // The bar fills as a fraction of 200, so an angular velocity of 100 shows half a
                // bar, while the text shows the raw value.
                float value = wheel.AngVel / 200.0f;
                var text = String.Format("{0:0.#}", wheel.AngVel);
                
                
                DebugHudGUIHelper.DrawVerticalBarWithText(drawer, textPos, size, value, Color.Gray, Color.Red, text);
            }


            { 
                // Inverting the orientation takes world velocity into car space. The same -Z and
                // -X mapping as the wheels then puts it on screen at 0.005 units per velocity
                // unit.
                var worldVel = car.Car.Velocity;
                var modelSpace = Matrix.Invert(car.Car.Orientation);
                
                var localVel = Vector3.Transform(worldVel, modelSpace);
                
                var leftVel = new Vector2(-localVel.Z, -localVel.X);
                drawer.DrawArrow(centre, centre + 0.005f * leftVel, Color.Yellow);
            }
        }

        /// <summary>
        /// Draws two labelled bars, total speed and longitudinal speed, each converted to km/h and
        /// shown as a fraction of 150, so 75 km/h fills half a bar.
        /// </summary>
        private void DrawBasicTelemetry(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            
            // The height and width of the value text under the bar graphs
            var textScale = new Vector2(textHeight, textHeight);
            // Specifies height and width of the bar in bar graph
            var barScale = new Vector2(barWidth, barHeight);


            float value;
            var text = "";

            Vector2 leftmost = new Vector2(0.0f, 0.0f) + offset;
            var left = new Vector2(widthBetweenBars, 0.0f) + offset;


            var ptInSs = drawer.ConvertToScreenSpaceStretched(leftmost);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Velocity"));

            var vel = car.Car.Speed;
            var speedKmh = MathUtils.ToKmh(vel);

            value = speedKmh / 150.0f;
            text = String.Format("{0:0.##}", speedKmh);


            // textScale adds textHeight on both axes, so each bar starts below and to the right of
            // its label anchor.
            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, leftmost + textScale, barScale, value, Color.Gray, Color.Red, text);

            ptInSs = drawer.ConvertToScreenSpaceStretched(left);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Long Vel"));

            var longSpeed = car.Car.LongitudinalSpeed;
            var longSpeedKmh = MathUtils.ToKmh(longSpeed);

            value = longSpeedKmh / 150.0f;
            text = String.Format("{0:0.##}", longSpeedKmh);


            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, left + textScale, barScale, value, Color.Gray, Color.Red, text);
        }

        /// <summary>
        /// Draws four input bars spaced 0.1 apart. Throttle and brake are clamped at zero so
        /// negative values show an empty bar, while hand brake is shown unchanged.
        /// </summary>
        private void DrawInputs(DrawHelper drawer, CarObject car, Vector2 offset)
        {

            // The height and width of the value text under the bar graphs
            var textScale = new Vector2(textHeight, textHeight);
            // Specifies height and width of the bar in bar graph
            var barScale = new Vector2(barWidth, barHeight);


            float value;
            var text = "";

            Vector2 left = new Vector2(0.0f, 0.0f) + offset;
            var right = new Vector2(widthBetweenBars, 0.0f) + offset;
            var right2 = new Vector2(0.2f, 0.0f) + offset;
            var right3 = new Vector2(0.3f, 0.0f) + offset;


            var ptInSs = drawer.ConvertToScreenSpaceStretched(left);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Throttle"));

            value = System.Math.Max(0.0f, car.Car.Throttle);
            text = String.Format("{0:0.###}", value);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, left + textScale, barScale, value, Color.Gray, Color.Red, text);

            ptInSs = drawer.ConvertToScreenSpaceStretched(right);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Brake"));

            value = System.Math.Max(0.0f, car.Car.Brake);
            text = String.Format("{0:0.###}", value);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, right + textScale, barScale, value, Color.Gray, Color.Red, text);

            ptInSs = drawer.ConvertToScreenSpaceStretched(right2);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Hand Brake"));

            value = car.Car.HandBrake;
            text = String.Format("{0:0.###}", value);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, right2 + textScale, barScale, value, Color.Gray, Color.Red, text);

            ptInSs = drawer.ConvertToScreenSpaceStretched(right3);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Steering"));

            // Maps a steer of -1 to 0 and +1 to 1, so centred steering shows half a bar and -0.5
            // gives 0.25. The text keeps the signed value.
            value = (1.0f + car.Car.CurrSteer) / 2.0f;
            text = String.Format("{0:0.###}", car.Car.CurrSteer);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, right3 + textScale, barScale, value, Color.Gray, Color.Red, text);
        }

        /// <summary>
        /// Plots the selected wheel's slip ratio curve and slip angle curve side by side, 0.3
        /// apart, each marked at the wheel's current value.
        /// </summary>
        private void DrawSlipGraphs(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            // Length of both axis in the graph
            var graphScale = new Vector2(0.25f, 0.25f);
            var graphPos = new Vector2(0.0f, 0.0f) + offset;
            var graphPos2 = new Vector2(0.3f, 0.0f) + offset;

            // Wheel whose slip curves are shown
            var idx = WheelGraphsIndex;
            
            // Slip ratio curve
            DebugHudGUIHelper.DrawGraph(drawer, graphPos, graphScale, car.Car.Wheels[idx].SlipRatioCurve, car.Car.Wheels[idx].SlipRatio);


            // Slip angle curve
            DebugHudGUIHelper.DrawGraph(drawer, graphPos2, graphScale, car.Car.Wheels[idx].SlipAngleCurve, car.Car.Wheels[idx].SlipAngle);
        }

        /// <summary>
        /// Shows RPM and drive torque as fractions of their maxima, then the torque curve marked at
        /// the current RPM.
        /// </summary>
        private void DrawEngineTelemetry(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            // The height and width of the value text under the bar graphs
            var textScale = new Vector2(textHeight, textHeight);

            // Specifies height and width of the bar in bar graph
            var barScale = new Vector2(barWidth, barHeight);
            var graphScale = new Vector2(0.25f, 0.25f);

            float value;
            var text = "";

            var engine = car.Car.Engine;


            Vector2 left = new Vector2(0.0f, 0.0f) + offset;
            var right = new Vector2(widthBetweenBars, 0.0f) + offset;
            var right2 = new Vector2(0.2f, 0.0f) + offset;


            var ptInSs = drawer.ConvertToScreenSpaceStretched(left);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "RPM"));

            // Example: 3000 RPM with a 6000 maximum fills half the bar.
            value = engine.RPM / engine.MaxRPM;
            text = String.Format("{0:0.#}", engine.RPM);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, left + textScale, barScale, value, Color.Gray, Color.Red, text);

            ptInSs = drawer.ConvertToScreenSpaceStretched(right);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Drive Torque"));

            value = engine.DriveTorque / engine.MaxDriveTorque;
            text = String.Format("{0:0.#}", engine.DriveTorque);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, right + textScale, barScale, value, Color.Gray, Color.Red, text);

            DebugHudGUIHelper.DrawGraph(drawer, right2, graphScale, engine.TorqueVsRPM, engine.RPM);

        }

        /// <summary>
        /// Shows a drifting factor bar plus text rows for angular velocity about Y, angular damping
        /// about Y, drift force magnitude and car state.
        /// </summary>
        private void DrawDriftingTelemetry(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            // The height and width of the value text under the bar graphs
            var textScale = new Vector2(textHeight, textHeight);

            // Specifies height and width of the bar in bar graph
            var barScale = new Vector2(barWidth, barHeight);

            float value;
            var text = "";

            Vector2 left = new Vector2(0.0f, 0.0f) + offset;
            var extraInfos = new Vector2(widthBetweenBars, 0.015f) + offset;


            var ptInSs = drawer.ConvertToScreenSpaceStretched(left);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "DriftingF"));

            // Shifting by 2 and dividing by 4 maps -2..2 onto 0..1, so a factor of 0 shows half a
            // bar.
            value = (car.Car.DriftingFactor + 2.0f) / 4.0f;
            text = String.Format("{0:0.##}", car.Car.DriftingFactor);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, left + textScale, barScale, value, Color.Gray, Color.Red, text);


            {
                // Vector2 is a struct, so textInfo is a copy. Each row moves it down by textHeight
                // in normalised units before conversion, leaving extraInfos unchanged.
                var textInfo = extraInfos;

                ptInSs = drawer.ConvertToScreenSpaceStretched(textInfo);
                text = String.Format("angVel = {0:0.#}", car.Body.AngularVelocity.Y);
                drawer.DrawText(new PosText2DDesc(ptInSs, text));
                textInfo.Y += textHeight;

                ptInSs = drawer.ConvertToScreenSpaceStretched(textInfo);
                text = String.Format("angVelDamp = {0:0.#}", car.Car.AngularDamping.Y);
                drawer.DrawText(new PosText2DDesc(ptInSs, text));
                textInfo.Y += textHeight;

                ptInSs = drawer.ConvertToScreenSpaceStretched(textInfo);
                text = String.Format("driftForce = {0:0.#}", car.Car.DriftForce.Length());
                drawer.DrawText(new PosText2DDesc(ptInSs, text));
                textInfo.Y += textHeight;
                
                ptInSs = drawer.ConvertToScreenSpaceStretched(textInfo);
                text = "State = " + car.Car.State;
                // The state text turns green only while the car is drifting.
                var col = (car.Car.State == RacingCar.CarState.Drifting) ? Color.Green : Color.White;
                drawer.DrawText(new PosText2DDesc(ptInSs, text, col));
            }
        }

        /// <summary>
        /// Shows gear change progress as a bar, then lists gear ratios, the differential ratio,
        /// transmission efficiency and the total torque multiplier as pixel-spaced rows.
        /// </summary>
        private void DrawGearBoxTelemetry(DrawHelper drawer, CarObject car, Vector2 offset)
        {
            // The height and width of the value text under the bar graphs
            var textScale = new Vector2(textHeight, textHeight);

            // Specifies height and width of the bar in bar graph
            var barScale = new Vector2(barWidth, barHeight);

            float value;
            var text = "";

            var gearBox = car.Car.GearBox;


            Vector2 left = new Vector2(0.0f, 0.0f) + offset;
            var extraInfos = new Vector2(0.15f, 0.0f) + offset;


            var ptInSs = drawer.ConvertToScreenSpaceStretched(left);
            drawer.DrawShadowText(new PosText2DDesc(ptInSs, "Change Time"));

            // Example: 0.1 seconds into a 0.2 second change time fills half the bar.
            value = gearBox.TimeChangingGear / gearBox.GearChangeTime;
            text = String.Format("{0:0.###}", gearBox.TimeChangingGear);

            DebugHudGUIHelper.DrawVerticalBarWithText(drawer, left + textScale, barScale, value, Color.Gray, Color.Red, text);

            // Draw the gear ratio infomation
            {
                var notInGearColor  = Color.Gray;
                var drivingGearColor = Color.Red;
                var inGearColor      = Color.LightGreen;

                ptInSs = drawer.ConvertToScreenSpaceStretched(extraInfos);

                // Eight slots are walked, drawing gears up to NumForwardGears and always Back;
                // empty slots still take a 16 pixel row so positions stay fixed.
                for (var i=0; i < (int)GearId.TotalNumberOfGears; ++i)
                {
                    var color = notInGearColor;
                    // The current gear is red while a change is in progress and light green once
                    // engaged, and every other gear is grey.
                    if (gearBox.CurrentGear == i)
                    {
                        color = (gearBox.ChangingGear) ? drivingGearColor : inGearColor;
                    }

                    if ((i <= gearBox.NumForwardGears) || (i == (int)GearId.Back)) 
                    { 
                        text = string.Format("{0}: {1:0.###}", ((GearId)i).ToString(), gearBox.GearRatio[i]);
                        drawer.DrawShadowText(new PosText2DDesc(ptInSs, text, color));
                    }
                    ptInSs.Y += 16.0f;
                }

                // These rows continue at 16 pixels apart below the last gear slot, so their
                // position does not depend on how many gears are shown.
                text = string.Format("Differential ratio: {0:0.###}", gearBox.DifferentialRatio);
                drawer.DrawShadowText(new PosText2DDesc(ptInSs, text, Color.LightGray));
                ptInSs.Y += 16.0f;

                text = string.Format("Transmission efficiency: {0:0.###}", gearBox.TransmissionEfficiency);
                drawer.DrawShadowText(new PosText2DDesc(ptInSs, text, Color.LightGray));
                ptInSs.Y += 16.0f;

                text = string.Format("Total Torque Multiplier: {0:0.###}", gearBox.TotalTorqueMultiplier);
                drawer.DrawShadowText(new PosText2DDesc(ptInSs, text, Color.White));


            }
        }
    }
}
