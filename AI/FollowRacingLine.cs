/*
 * Steers one AI car by building a short predicted path ahead of it and chasing a point on that
 * path. On each Update it may first pick a new random lateral offset. Once the car has moved far
 * enough, it rebuilds a spline through track positions ahead and samples it into points. Each
 * point gets a speed limit from its curvature and from the braking distance to later points. A
 * point a set distance along the samples, pushed further along its direction, becomes the target,
 * and its interpolated limit becomes the target speed. Throttle, brake, steering and hand brake
 * come from both, scaled by the player's skill and attitude.
 */
using System;
using System.Collections.Generic;
using MiniRaceSetupInfo;
using Microsoft.Xna.Framework;
using Shared.Utils;
using Shared.Graphics;

namespace AI
{
    public class FollowRacingLine : IAction
    {
        /// <summary>
        /// These are the far ends of the lerps in GetAttitudeSpeedFactor; the resulting factor
        /// multiplies every curvature speed limit.
        /// </summary>
        public const float AggressiveMaxTargetSpeedFactor = 2.0f;
        public const float CowardMaxTargetSpeedFactor = 0.75f;
        public const float MinDistToRecalcSplineSq = 4.0f; //2m

        private AIPlayer player;
        private Vector3 targetPosition;
        private Matrix targetOrientation;
        private float targetSpeed;

        private float timeSinceLastCalc;
        /// <summary>
        /// A negative value means no lateral offset is in use. PredictPathSpline then leaves the
        /// walked track points alone, and UpdateTargetUPos restarts from 0.5 at its next pick.
        /// </summary>
        private float targetU = -1.0f;
        /// <summary>
        /// Starts far from any real position, so the first CalculateTargetPoint always builds the
        /// predicted path.
        /// </summary>
        private Vector3 posLastPredictSpline = new Vector3(-1000000.0f, -1000000.0f, -1000000.0f);
        private Vector3 predictedTargetPos, predictedTargetDir;
        private Spline<Vector3> predictedPath = new Spline<Vector3>();
        private List<SplinePoint> predictedPoints = new List<SplinePoint>();
        
        // Temp variables created once to avoid GC overhead
        private List<Vector3> splinePredictedPositions = new List<Vector3>(128);

        private Random rand;
        /// <summary>
        /// A reused walker that PredictPathSpline resets to the car's track position and moves
        /// forward on each call.
        /// </summary>
        private TrackLogic.TrackPoint splineWalkerTrackPt = new TrackLogic.TrackPoint();

        public bool ShowDebugRenderSpline=false;

        public FollowRacingLine(AIPlayer player)
        {
            this.player = player;
            // Shares the player's Random instance instead of creating its own.
            this.rand = player.Rand;
        }

        #region IAction Members

        public virtual float Evaluate(AIPlayerInput input)
        {
            return 0.1f;
        }

        public virtual void Activate()
        {

        }

        public virtual void Deactivate()
        {
        }

        public virtual void Update(float deltaTime, AIPlayerInput input, AIPlayerOutput output)
        {
            // Order matters: path prediction reads targetU, and the outputs read the
            // targetPosition and targetSpeed that CalculateTargetPoint sets.
            UpdateTargetUPos(deltaTime);
            CalculateTargetPoint(input);
            GeneratePlayerOutput(output);
        }


        public virtual void DebugRender()
        {
            DrawHelper drawer = player.Manager.DrawHelper;

            drawer.DrawPoint(player.Position, 2.0f, Color.Aqua);
            drawer.DrawPoint(targetPosition, 2.0f, Color.Aqua);
            drawer.DrawLine(player.Position, targetPosition, Color.Aqua);
            drawer.DrawArrow(targetPosition, targetPosition + 5.0f * targetOrientation.Right, Color.GreenYellow, 0.2f);

            DebugRenderPredictedPoints(drawer);

            if (ShowDebugRenderSpline)
            {
                DebugRenderSpline(drawer);
            }
        }

        public virtual void Release()
        {
            this.player = null;
            this.predictedPath = null;
            this.predictedPoints = null;
            this.rand = null;
        }

        #endregion

        #region Properties
        public AIPlayer Player
        {
            get { return player; }
        }

        public Vector3 TargetPosition
        {
            get { return targetPosition; }
        }

        public Matrix TargetOrientation
        {
            get { return targetOrientation; }
        }

        public float TargetSpeed
        {
            get { return targetSpeed; }
        }

        public Spline<Vector3> PredictedPath
        {
            get { return predictedPath; }
        }

        public List<SplinePoint> PredictedPoints
        {
            get { return predictedPoints; }
        }
        #endregion readonly Properties

        #region Private
        private void DebugRenderSpline(DrawHelper drawer)
        {
            if (!predictedPath.Valid())
            {
                return;
            }

            // Samples the spline at 20 points and draws them as a polyline; it is skipped while
            // the spline is not valid, for example before the first prediction.
            int numPoints = 20;
            Vector3[] positions = new Vector3[numPoints];
            this.predictedPath.GenerateSplinePoints(positions);

            for (int i = 1; i < numPoints; i++)
            {
                drawer.DrawLine(positions[i - 1], positions[i], Color.Orange);
            }

        }

        private void DebugRenderPredictedPoints(DrawHelper drawer)
        {
            float maxIncreaseSpeed = player.VehicleAIInfo.DiffTargetSpeedForMaxThrottle;
            float maxDecreaseSpeed = player.VehicleAIInfo.DiffTargetSpeedForMaxBrake;

            Vector3 green = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 red = new Vector3(1.0f, 0.0f, 0.0f);

            float groundSpeed = player.GroundSpeed;

            // Skips the first and last points, which never get a curvature limit. Each segment is
            // green when its limit exceeds speed plus the throttle range, red when the limit is
            // below speed minus the brake range, and a blend otherwise. Example: speed 100, ranges
            // 40 and 25, limit 100 gives fraction 25/65 ≈ 0.38, mostly red.
            for (int i = 1; i < this.predictedPoints.Count - 1; i++)
            {
                Vector3 srcPos = predictedPoints[i].pos;
                Vector3 dstPos = predictedPoints[i + 1].pos;

                Vector3 dir = dstPos - srcPos;
                dir.Normalize();
                Vector3 right = Vector3.Cross(Vector3.Up, dir);
                right.Normalize();

                Vector3 color = green;
                if (predictedPoints[i].maxSpeed > 0.0f)
                {
                    if (groundSpeed + maxIncreaseSpeed < predictedPoints[i].maxSpeed)
                    {
                        color = green;
                    }
                    else if (groundSpeed - maxDecreaseSpeed > predictedPoints[i].maxSpeed)
                    {
                        color = red;
                    }
                    else
                    {
                        float fraction = (predictedPoints[i].maxSpeed - (groundSpeed - maxDecreaseSpeed)) / (maxIncreaseSpeed + maxDecreaseSpeed);
                        color = (1.0f - fraction) * red + fraction * green;
                    }
                }

                // Draws a triangle 1 unit wide at the point, tipped one unit along the segment
                // direction.
                drawer.FillTriangle(new TriangleDesc(srcPos + 0.5f * right, srcPos - 0.5f * right, srcPos + dir, new Color(color)));
            }
        }

        private void UpdateTargetUPos(float deltaTime)
        {
            timeSinceLastCalc += deltaTime;

            AISetupInfo aiConfig = player.Manager.AIConfig;
            // A new offset is picked only every TimeToRecalcTargetUPos seconds, and the timer
            // restarts at each pick.
            if (timeSinceLastCalc >= aiConfig.TimeToRecalcTargetUPos)
            {
                timeSinceLastCalc = 0.0f;

                // Lerp between the two extremes
                float maxWidthForNoDeviation = (1.0f - player.Skill) * aiConfig.MaxWidthToUseForSkill0 + player.Skill * aiConfig.MaxWidthToUseForSkill1;
                // The random step lies in [-0.375, 0.375) times the allowed width. Example: width
                // 1, targetU 0.5, draw 0.9 gives a step of 0.3 and a sum of 0.8, which is clamped
                // to 0.5.
                float percentMaxWidthToRandomize = 0.75f * (((float)rand.NextDouble() - 0.5f) * maxWidthForNoDeviation);

                if (targetU < 0.0f)
                {
                    targetU = 0.5f;
                }

                targetU += percentMaxWidthToRandomize;
                // The band has total width maxWidthForNoDeviation and is centred on 0; a result
                // below 0 counts as no offset (see targetU).
                targetU = MathHelper.Clamp(targetU, -0.5f * maxWidthForNoDeviation, 0.5f * maxWidthForNoDeviation);
            }
        }


        private void CalculateTargetPoint(AIPlayerInput input)
        {
            // The path is rebuilt only after the car has moved farther than the square root of
            // MinDistToRecalcSplineSq since the last rebuild; in between, the target is re-read
            // from the cached points.
            if (Vector3.DistanceSquared(posLastPredictSpline, input.position) > FollowRacingLine.MinDistToRecalcSplineSq)
            {
                PredictPathSpline(input);
                GeneratePredictedPoints();
                CalculateMaxSpeedsForPredictedPoints();
                this.posLastPredictSpline = input.position;
            }

            // Looks DistAheadToGetPredictedDirection along the cached points; a speed of -1 means
            // no limit there.
            GetPosAndDirInPredictedPoints(player.VehicleAIInfo.DistAheadToGetPredictedDirection, out predictedTargetPos, out predictedTargetDir, out targetSpeed);

            // Something went wrong!!
            if (float.IsNaN(targetSpeed) || float.IsInfinity(targetSpeed))
            {
                // -1 is the "no target speed" value, which makes GenerateThrottleAndBrakeOutput
                // apply full throttle.
                targetSpeed = -1.0f;
            }

            // Calculate the Target Point and orientation
            targetPosition = predictedTargetPos + player.VehicleAIInfo.TargetPointDirectionFactor * predictedTargetDir;
        }

        /// <summary>
        /// Returns 1 at skill 0. For an aggressive player, skill is halved and the factor is 2 - (1
        /// - skill/2), so skill 1 gives 1.5. Otherwise the factor is 1 - 0.25*skill, so skill 1
        /// gives 0.75. Large skills push a below 0, where Max holds it at 0 and the factor at the
        /// lerp's far end.
        /// </summary>
        public float GetAttitudeSpeedFactor()
        {
            float skill = player.Skill;
            EAttitudeType attitude = player.Attitude;

            float speedFactor;

            if (attitude == EAttitudeType.Aggressive)
            {
                skill *= 0.5f;
                float a = 1.0f - skill;
                a = System.Math.Max(a, 0.0f);
                speedFactor = MathHelper.Lerp(FollowRacingLine.AggressiveMaxTargetSpeedFactor, 1.0f, a);
            }
            else
            {
                float a = 1.0f - skill;
                a = System.Math.Max(a, 0.0f);
                speedFactor = MathHelper.Lerp(FollowRacingLine.CowardMaxTargetSpeedFactor, 1.0f, a);
            }

            return speedFactor;
        }

        private void PredictPathSpline(AIPlayerInput input)
        {
            predictedPath.Clear();

            // The spline starts at the car's own position. It then gets one control point every
            // SplineControlPointsSeparation until TotalLengthOfPredictedPath is reached.
            predictedPath.AddPoint(input.position);

            AISetupInfo aiConfig = player.Manager.AIConfig;
            splineWalkerTrackPt.Set(input.posInTrack.Link, input.posInTrack.U, input.posInTrack.V);
            // Over the first FractionOfPredPathToYieldUPos of the path, the lateral position
            // blends from where the car is toward targetU. Example: total 100 and fraction 0.3
            // blend over 30, so the control point at 15 sits halfway.
            float uDistToRacingLine = splineWalkerTrackPt.GetUDistToRacingLine();

            float uDisplacementAllowed = aiConfig.FractionOfPredPathToYieldUPos * aiConfig.TotalLengthOfPredictedPath;

            float separation = aiConfig.SplineControlPointsSeparation;
            float totalLength = 0.0f;

            while (totalLength < aiConfig.TotalLengthOfPredictedPath)
            {
                totalLength += separation;
                splineWalkerTrackPt.MoveForwardInTrack(separation);

                // The offset is only applied while one is in use; otherwise each control point
                // keeps wherever the walker lands.
                if (targetU >= 0.0f)
                {
                    if (totalLength < uDisplacementAllowed)
                    {
                        float frac = totalLength / uDisplacementAllowed;
                        float controlPointU = (1.0f - frac) * uDistToRacingLine + frac * targetU;
                        splineWalkerTrackPt.SetUPosRespectToRacingLine(controlPointU);
                    }
                    else
                    {
                        splineWalkerTrackPt.SetUPosRespectToRacingLine(targetU);
                    }
                }

                predictedPath.AddPoint(splineWalkerTrackPt.Pos);
            }

            predictedPath.ExtendInitialAndFinalPoints();
        }

        private void GeneratePredictedPoints()
        {
            AISetupInfo aiConfig = player.Manager.AIConfig;
            // Example: length 100 and spacing 5 give 21 samples, so the last sample lands on the
            // spline's end.
            int numPoints = (int)(aiConfig.TotalLengthOfPredictedPath / aiConfig.SeparationOfPredictedPoints) + 1;

            predictedPath.GenerateSplinePoints(numPoints, splinePredictedPositions);

            predictedPoints.Clear();
            // Every point starts with maxSpeed -1, meaning no limit, until
            // CalculateMaxSpeedsForPredictedPoints fills it in.
            predictedPoints.Add(new SplinePoint(splinePredictedPositions[0], -1.0f));

            // Add my spot checking distances
            float minDistanceSepSq = aiConfig.SeparationOfPredictedPoints * aiConfig.SeparationOfPredictedPoints;
            bool anyDistantPoint = false;
            for (int i = 1; i < numPoints - 1; i++)
            {
                // The flag latches. Interior samples are skipped until one lies farther than one
                // spacing from the start, then all later ones are kept. Points bunched near the
                // car would give very short segments and so large curvatures.
                anyDistantPoint = anyDistantPoint || Vector3.DistanceSquared(splinePredictedPositions[0], splinePredictedPositions[i]) > minDistanceSepSq;
                if (anyDistantPoint)
                {
                    predictedPoints.Add(new SplinePoint(splinePredictedPositions[i], -1.0f));
                }
            }
            
            // The last sample is always added, so the list holds at least two entries.
            predictedPoints.Add(new SplinePoint(splinePredictedPositions[numPoints - 1], -1.0f));
        }


        private void CalculateMaxSpeedsForPredictedPoints()
        {
            //Calculate max speed on curvature
            CalculateMaxSpeedsOnCurvature();

            // Go backwards to see if too fast
            BackPropagateVelocities();
        }

        private void CalculateMaxSpeedsOnCurvature()
        {
            // Limits are given only to interior points; the first and last keep -1.
            float attitudeSpeedFactor = GetAttitudeSpeedFactor();

            for (int i = 1; i < this.predictedPoints.Count - 1; i++)
            {
                Vector3 dir1 = (predictedPoints[i].pos - predictedPoints[i - 1].pos);
                Vector3 dir2 = (predictedPoints[i + 1].pos - predictedPoints[i].pos);
                // Heights are dropped so climbs and dips don't count as turning.
                dir1.Y = 0; dir2.Y = 0;
                dir1.Normalize(); dir2.Normalize();

                float dot = Vector3.Dot(dir1, dir2);
                // Rounding can push the dot of two unit vectors slightly above 1, where Acos
                // returns NaN.
                dot = System.Math.Min(1.0f, dot);
                float angle = (float)System.Math.Acos(dot);

                float dist = Vector3.Distance(predictedPoints[i - 1].pos, predictedPoints[i].pos);

                // This is the turn angle per metre of the incoming segment, in rad/m, the same
                // units as the curve's Y values.
                float curvature = angle / dist;
                float speed = CalculateVelocityForCurvature(curvature);

                // Negative no-limit values stay negative after scaling.
                speed *= attitudeSpeedFactor;

                // SplinePoint is a struct, so the list indexer returns a copy; the copy is changed
                // and written back.
                SplinePoint point = predictedPoints[i];
                point.maxSpeed = speed;
                this.predictedPoints[i] = point;
            }
        }

        /// <summary>
        /// Curve points are read as X = speed and Y = the highest curvature allowed at that speed,
        /// with Y falling as X rises. Curvature at or below the last Y means no limit, and at or
        /// above the first Y gives the floor of 25. Otherwise the first point whose Y is not above
        /// the curvature is found, and the speed is interpolated from it and the point before.
        /// </summary>
        private float CalculateVelocityForCurvature(float curvature)
        {
            LinearCurve curvatureVsSpeed = player.VehicleAIInfo.CurvatureVsSpeed;

            int numPoints = curvatureVsSpeed.NumPoints;
            float curvatureAtMinSpeed = curvatureVsSpeed.Points[0].Y;
            float curvatureAtMaxSpeed = curvatureVsSpeed.Points[numPoints - 1].Y;

            if (curvature <= curvatureAtMaxSpeed)
            {
                return -1.0f; //No limit imposed
            }
            else if (curvature >= curvatureAtMinSpeed)
            {
                return 25.0f; //Slowest speed allowed
            }

            int i = 1;
            while (i < numPoints && curvature < curvatureVsSpeed.Points[i].Y) i++;

            if (i == numPoints)
            {
                return -1.0f; //No limit imposed
            }

            float ans = -1.0f;
            // Example: the pair (100, 2.5°) and (150, 1°) with curvature 2° gives denom 1.5°, frac
            // 0.667 and speed 0.333*150 + 0.667*100 ≈ 117. A flat or rising pair yields -1.
            float denom = curvatureVsSpeed.Points[i - 1].Y - curvatureVsSpeed.Points[i].Y;
            if (denom > 0.0f)
            {
                float frac = (curvature - curvatureVsSpeed.Points[i].Y) / denom;
                ans = (1.0f - frac) * curvatureVsSpeed.Points[i].X + frac * curvatureVsSpeed.Points[i - 1].X;
            }

            return ans;
        }

        private void BackPropagateVelocities()
        {
            // Walks from the second-last point back to the second. It only lowers or sets limits,
            // so that braking from each point can reach the next point's limit in time.
            float speedLossPerSec = player.VehicleAIInfo.MaxSpeedLossPerSec;

            for (int i = this.predictedPoints.Count - 2; i >= 1; i--)
            {
                float backSpeed = this.predictedPoints[i + 1].maxSpeed;

                if (backSpeed > 0.0f)
                {

                    float dist = Vector3.Distance(predictedPoints[i + 1].pos, predictedPoints[i].pos);
                    float backSpeedMs = Shared.Utils.MathUtils.ToMs(backSpeed);

                    // We need to apply now some of it as we cant wait to then
                    float timeToReachPoint = dist / backSpeedMs;

                    float speedLossToApply = timeToReachPoint * speedLossPerSec;

                    // If we start braking now we lose a bit of speed
                    float speedToNowReachNextPoint = backSpeed + speedLossToApply;

                    // Example: next limit 100, ToMs(100) = 27.8, 10 m apart gives 0.36 s. With
                    // MaxSpeedLossPerSec 50 this point may be at most 118, and a point with no
                    // limit takes that value too.
                    if (speedToNowReachNextPoint < predictedPoints[i].maxSpeed || predictedPoints[i].maxSpeed < 0.0f)
                    {
                        predictedPoints[i] = new SplinePoint(
                            predictedPoints[i].pos,
                            speedToNowReachNextPoint
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Accumulates distance along the points until it reaches distance, then interpolates
        /// position and speed inside that segment. Example: segments of 3 and 3 with distance 5
        /// stop on index 2 with prevTotalDist 3, totalDist 6 and fraction 0.667.
        /// </summary>
        private void GetPosAndDirInPredictedPoints(float distance, out Vector3 pos, out Vector3 dir, out float speed)
        {
            float totalDist = 0.0f, prevTotalDist=0.0f;
            int index = 1;

            while (index < predictedPoints.Count && totalDist < distance)
            {
                prevTotalDist = totalDist;
                totalDist += Vector3.Distance(predictedPoints[index - 1].pos, predictedPoints[index].pos);
                // The index stays on the segment that reaches the distance.
                if (totalDist < distance)
                    index++;
            }

            // When the path is shorter than distance, this returns the last point, the last
            // segment's direction and no speed limit; it needs at least two points.
            if (index == predictedPoints.Count)
            {
                dir = predictedPoints[predictedPoints.Count - 1].pos - predictedPoints[predictedPoints.Count - 2].pos;
                dir.Normalize();
                pos = predictedPoints[predictedPoints.Count - 1].pos;
                speed = -1.0f;
                return;
            }

            float fraction = (distance - prevTotalDist) / (totalDist - prevTotalDist);
            pos = (1.0f - fraction) * this.predictedPoints[index-1].pos + fraction * this.predictedPoints[index].pos;
            dir = predictedPoints[index].pos - predictedPoints[index - 1].pos;
            dir.Normalize();

            // If either end of the segment has no limit, the result has no limit too.
            if (predictedPoints[index].maxSpeed < 0.0f || predictedPoints[index-1].maxSpeed < 0.0f)
            {
                speed = -1.0f;
                return;
            }

            speed = (1.0f - fraction) * predictedPoints[index - 1].maxSpeed + fraction * predictedPoints[index].maxSpeed;
        }

        private void GeneratePlayerOutput(AIPlayerOutput output)
        {
            // Steering runs second because it may zero throttle and brake, and the hand-brake step
            // inside it may override all of them.
            GenerateThrottleAndBrakeOutput(output);
            GenerateSteeringOutput(output);
        }

        private void GenerateThrottleAndBrakeOutput(AIPlayerOutput output)
        {
            output.HandBrake = 0.0f;

            // We dont have a target speed so lets just go!
            if (this.targetSpeed < 0.0f)
            {
                output.Throttle = 1.0f;
                output.FootBrake = 0.0f;
                return;
            }

            float groundSpeed = player.GroundSpeed;
            if (this.targetSpeed >= groundSpeed)
            {
                // Throttle grows linearly with the shortfall. Example: target 120, speed 100 and
                // DiffTargetSpeedForMaxThrottle 40 give throttle 0.5.
                float frac = (targetSpeed - groundSpeed) / player.VehicleAIInfo.DiffTargetSpeedForMaxThrottle;
                frac = MathHelper.Clamp(frac, 0.0f, 1.0f);
                output.Throttle = frac;
                output.FootBrake = 0.0f;
            }
            else
            {
                // Example: speed 110, target 100 and DiffTargetSpeedForMaxBrake 25 give brake 0.4.
                float frac = (groundSpeed - targetSpeed) / player.VehicleAIInfo.DiffTargetSpeedForMaxBrake;
                frac = MathHelper.Clamp(frac, 0.0f, 1.0f);
                output.Throttle = 0.0f;
                output.FootBrake = frac;
            }
        }

        private void GenerateSteeringOutput(AIPlayerOutput output)
        {
            Vector3 targetDir = targetPosition - player.Position;
            Vector3 vehicleRight = player.Orientation.Right;
            // Both vectors are flattened to the ground plane so slopes don't add steering.
            targetDir.Y = 0.0f;
            vehicleRight.Y = 0.0f;
            targetDir.Normalize();
            vehicleRight.Normalize();
            
            // The car drives along its right vector, so the dot is the cosine of the angle between
            // its heading and the target: a target straight ahead reads as 0 degrees.
            float dot = Vector3.Dot(vehicleRight, targetDir);
            dot = MathHelper.Clamp(dot, -1.0f, 1.0f);

            float angle = (float)System.Math.Acos(dot);
            float angleInDegs = Shared.Graphics.MathUtils.Rad2Deg(angle);
            // The unsigned angle is scaled so that AngleForMaxSteering reads as full lock, raised
            // by skill, then snapped to steps; DiscretizeSteering also clamps it to [0, 1].
            float steer = angleInDegs / player.VehicleAIInfo.AngleForMaxSteering;
            steer *= CalcSteeringSkillMultiplier(player.Skill);
            steer = DiscretizeSteering(steer, player.Skill);

            Vector3 cross = Vector3.Cross(targetDir, vehicleRight);
            // The sign comes from which side the target lies on; only here does steer become
            // negative, giving a final range of [-1, 1].
            if (cross.Y < 0.0f)
            {
                steer = -steer;
            }

            output.Steer = steer;

            // Stop accelerating when we steer too much!
            float threshold = player.Skill * 0.5f;
            // Skill 0 gives 200 and skill 1 gives 150, in GroundSpeed units, so more skilled
            // drivers lift off at lower speeds.
            float minSpeedToApplyStop = (2.0f - threshold) * 100.0f;
            if (angleInDegs >= player.VehicleAIInfo.AngleToStopAccelerating && player.GroundSpeed > minSpeedToApplyStop)
            {
                output.Throttle = 0.0f;
                output.FootBrake = 0.0f;
            }

            GenerateHandBrake(angleInDegs, output);
        }

        /// <summary>
        /// Above ground speed 80, a large steering angle triggers the hand brake. The threshold is
        /// 90 times sh + 0.15*(1 - sh), where sh = 0.5*skill: skill 0 gives 13.5 degrees and skill
        /// 1 gives 51.75.
        /// </summary>
        private void GenerateHandBrake(float steeringAngle, AIPlayerOutput output)
        {
            //No (or very little) hand brake if low speed
            if (player.GroundSpeed < 80.0f)
            {
                output.HandBrake = 0.0f;
                return;
            }

            const float maxSkillHandBrakeThreshold = 0.5f;
            const float minThreshold = 0.15f;
            float skillHandBrakeThreshold = maxSkillHandBrakeThreshold * player.Skill;
            float thresholdToUseHandBrake = skillHandBrakeThreshold + minThreshold * (1.0f - skillHandBrakeThreshold);
            float angleToUseHandBrake = thresholdToUseHandBrake * 90.0f;
            bool applyHandBrake = steeringAngle > angleToUseHandBrake;

            if (applyHandBrake)
            {
                output.HandBrake = 1.0f;
                output.FootBrake = 0.0f;

                // While the hand brake is on, any throttle above sh becomes full throttle.
                if (output.Throttle > skillHandBrakeThreshold)
                {
                    output.Throttle = 1.0f;
                }

                // Steering snaps to full lock, and a steer of exactly 0 goes to -1.
                if (output.Steer > 0.0f)
                {
                    output.Steer = 1.0f;
                }
                else
                {
                    output.Steer = -1.0f;
                }
            }
            else
            {
                output.HandBrake = 0.0f;
            }

        }

        /// <summary>
        /// Quantizes a [0, 1] steer into 1, 2, 4 or 10 steps, chosen by scaled skill. Example:
        /// skill 0.6 scales to 0.48, giving four steps, and 0.37*4 = 1.48 rounds to 1, giving 0.25.
        /// With one step, anything below 0.5 becomes 0, and Math.Round's default rounds 0.5 to
        /// even, also 0.
        /// </summary>
        private float DiscretizeSteering(float steeringValue, float skill)
        {
            float res = MathHelper.Clamp(steeringValue, 0.0f, 1.0f);

            skill *= 0.8f; // To make sure that we never get 100% skill
            int numDiscreteSteps;

            if (skill >= 0.6f)
            {
                numDiscreteSteps = 10;
            }
            else if (skill >= 0.4f)
            {
                numDiscreteSteps = 4;
            }
            else if (skill >= 0.2f)
            {
                numDiscreteSteps = 2;
            }
            else
            {
                numDiscreteSteps = 1;
            }

            float discreteSteerPos = (float)System.Math.Round(res * numDiscreteSteps);
            res = discreteSteerPos / numDiscreteSteps;

            return res;
        }

        /// <summary>
        /// Equals 1 + (skill/2)^2, so skill 0 gives 1 and skill 1 gives 1.25.
        /// </summary>
        private float CalcSteeringSkillMultiplier(float skill)
        {
            skill *= 0.5f; //To make sure that we always have steering skill less than 1.0
            float quadratic = 1.0f - skill * skill;
            return quadratic + 2.0f * (1.0f - quadratic);
        }
#endregion

        /// <summary>
        /// maxSpeed holds the speed limit at pos; any negative value means no limit.
        /// </summary>
        public struct SplinePoint
        {
            public Vector3 pos;
            public float maxSpeed;

            public SplinePoint(Vector3 pos, float maxSpeed)
            {
                this.pos = pos;
                this.maxSpeed = maxSpeed;
            }
        }
    }
}
