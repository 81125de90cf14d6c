/*
 * Holds one racer's state: it loads the car model and physics vehicle, turns per-frame input into
 * throttle, brake and steering on that vehicle, and tracks laps and race progress from the point
 * it projects onto the track. The constructor reads the vehicle parameters and must run before
 * LoadContent, which builds the vehicle from them; Update, Render and the physics helpers need the
 * vehicle that LoadContent creates. In each Update the body's pose is copied, crossing the start
 * line raises the lap count, and the lap and distance give ProgressInRace, which the leaderboard
 * sorts on. ForceFinishRace fills in the remaining laps with estimated times when a race must end
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

using Shared.Physics;
using Shared.Utils;
using Shared.Graphics;
using TrackLogic;
using PlayerInput;
using MiniRaceSetupInfo;
using Sound;

namespace PlayerLogic
{
    /// <summary>
    /// Class that represents a player in the game. It can be a 
    /// human player or a robot.
    /// </summary>
    public class Player
    {
        private Vector3 position = Vector3.Zero;
        private Matrix orientation = Matrix.Identity;
        private Matrix[] wheelsTrans = new Matrix[4];
        /// <summary>
        /// -1 means the start line has not yet been crossed; the first crossing makes it 0, and the
        /// race counts as finished once it reaches the manager's NumberOfLaps.
        /// </summary>
        private int currentLap = -1;
        private PlayerStats stats = new PlayerStats();
        public const float TimeBetweenMetricLogs = 1.0f / 6.50f;
        private float timeSinceLastMetricsLog = 10.0f;
        /// <summary>
        /// Invoked by IncreaseLapCount on every lap increase, including the first crossing to lap 0
        /// and the laps added by ForceFinishRace.
        /// </summary>
        public PlayerEventDelegate LapFinishedEvent;

        public Model Model { get { return model; } }
        public Matrix[] BoneTransforms { get { return boneTransforms; } }
        public CarObject Vehicle { get { return vehicle; } }
        public CarDesc VehicleDesc { get { return vehicleDesc; } }
        public Color VehicleColor { get { return vehicleColor; } }
        public BoundingSphere BoundingSphere { get { return boundingSphere; } }
        public ModelMesh[] WheelMeshes { get { return wheelMeshes; } }
        public ModelMesh[] NonWheelMeshes { get { return nonWheelMeshes; } }
        public string Name { get { return name; } }
        public int Index { get { return index; } }
        public bool IsHuman { get { return isHuman; } }
        public Vector3 Position { get { return position; } }
        public Matrix Orientation { get { return orientation; } }
        public Matrix[] WheelsTrans { get { return wheelsTrans; } }
        /// <summary>
        /// Orientation followed by translation, i.e. the car's local-to-world matrix without the
        /// visual height offset that Render adds.
        /// </summary>
        public Matrix Translation { get { return orientation * Matrix.CreateTranslation(position); } }
        public TrackPoint TrackPoint { get { return trackPoint; } }
        public int CurrentLap { get { return currentLap; } }

        /// <summary>
        /// The distance (in meters) raced by this player since he last crossed 
        /// the starting line.
        /// </summary>
        public float LengthRacedInLap { get { return lengthRacedInLap; } }
        /// <summary>
        /// The total distance raced by the player since the beggining of the race.
        /// </summary>
        public float TotalLengthRaced { get { return totalLengthRaced; } }
        /// <summary>
        /// The distance raced by the player in % of the current lap.
        /// </summary>
        public float ProgressInLap { get { return progressInLap; } }
        /// <summary>
        /// The progress according to the track raced, in % of the entire race. 
        /// </summary>
        public float ProgressInRace { get { return progressInRace; } }

        /// <summary>
        /// Whether or not this player has finished the race.
        /// </summary>
        public bool RaceFinished { get { return currentLap >= manager.NumberOfLaps; } }
        /// <summary>
        /// Recorded statistics from this player's run.
        /// </summary>
        public PlayerStats Stats { get { return stats; } }
        /// <summary>
        /// Zero-based rank written by the leaderboard or by SetPlayerLeaderboardPosition.
        /// </summary>
        public int LeaderboardPosition { get { return stats.LeaderboardPosition; } }
        /// <summary>
        /// Needs both the reflection map and the environment cube; the cube is only supplied
        /// through SetInitialShaderParameters.
        /// </summary>
        public bool ReflectionsEnabled { get { return reflectionTexture != null && environmentTexture != null; } }
        public bool RenderPhysicsInfo { get; set; }
        public bool RenderLogicInfo { get; set; }

        private const int NumWheelRays = 1;
        /// <summary>
        /// Mesh names matched case-insensitively in IdentifyWheelMeshes to split the wheel meshes
        /// from the body.
        /// </summary>
        public const string RearLeftWheelName = "wheel_r_l_obj";
        public const string RearRightWheelName = "wheel_r_r_obj";
        public const string FrontLeftWheelName = "wheel_f_l_obj";
        public const string FrontRightWheelName = "wheel_f_r_obj";

        #region Privates

        private PlayerManager manager;
        private PlayerDesc descriptor;
        private Model model;
        private Matrix[] boneTransforms;
        private Texture2D reflectionTexture;
        private TextureCube environmentTexture;
        private BoundingSphere boundingSphere;
        private CarDesc vehicleDesc;
        private CarObject vehicle;
        private Color vehicleColor;
        private ModelMesh[] wheelMeshes;
        private ModelMesh[] nonWheelMeshes;
        private string name;
        private int index;
        private bool isHuman;

        private TrackPoint trackPoint;
        /// <summary>
        /// Link of the track point at the end of the previous Update, compared with the current one
        /// to detect a start-line crossing.
        /// </summary>
        private TrackLink previousTrackLink;
        /// <summary>
        /// Body velocity stored at the end of Update, so during the next Update's wall check it
        /// holds the previous frame's velocity.
        /// </summary>
        private Vector3 lastVelocity;

        private float lengthRacedInLap; //length raced in current lap
        private float totalLengthRaced; //total length raced in entire race
        private float progressInLap;    //percentage of the current lap that has been completed
        private float progressInRace;   //overall percentage of the race that has been completed. This is the most important attribute for ordering the position of players along the track.

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="descriptor">Player descriptor.</param>
        /// <param name="playerManager">Player manager.</param>
        /// <param name="index">Index in the collection of players.</param>
        public Player(PlayerDesc descriptor, PlayerManager playerManager, int index)
        {
            manager = playerManager;
            this.descriptor = descriptor;
            // The track point starts at the default zero position; SetPosition or Update moves it
            // later.
            trackPoint = new TrackPoint(manager.TrackLogic, position);

            // Must precede LoadContent, which builds the vehicle from the descriptor read here.
            LoadVehicleDescFromFile();
            InitDebugRenderProperties();
            this.index = index;
            name = descriptor.Name;
            isHuman = descriptor.IsHumanPlayer;
            int colorIndex = descriptor.Vehicle.ColorIndex;
            // An out-of-range colour index falls back to the first available colour instead of
            // throwing.
            if (colorIndex < 0 || colorIndex >= AvailableVehicles.AvailableColorsToSelect.Count)
                colorIndex = 0;
            vehicleColor = AvailableVehicles.AvailableColorsToSelect[colorIndex];
        }

        /// <summary>
        /// Loads this player's 3D model and initializes car data.
        /// </summary>
        /// <param name="content">Content loader to be used in the loading process.</param>
        /// <returns>True if succeded, false otherwise.</returns>
        public bool LoadContent(ContentManager content)
        {
            bool success = true;

            try
            {
                // model
                if (descriptor.VehicleModel == null)
                    model = content.Load<Model>(descriptor.VehicleModelFilename);
                else
                    model = descriptor.VehicleModel;

                // bone transforms
                boneTransforms = new Matrix[model.Bones.Count];
                // Absolute (model-space) bone transforms, computed once here; Render combines each
                // mesh's parent-bone entry with the car's world matrix.
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                // wheels meshes
                IdentifyWheelMeshes();

                // bounding sphere
                GenerateBoundingSphere();

                // reflection map
                if (descriptor.ReflectionTextureFilename != null && descriptor.ReflectionTextureFilename.Length > 0)
                    reflectionTexture = content.Load<Texture2D>(descriptor.ReflectionTextureFilename);
                else
                    reflectionTexture = null;

                // The vehicle is created from vehicleDesc, which the constructor leaves non-null,
                // using the magnitude of the current physics system's gravity.
                float gravityStrength = JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.Gravity.Length();
                vehicle = new CarObject(vehicleDesc, gravityStrength);
                // Places the new body at the player's current pose, so a SetPosition made before
                // loading still takes effect.
                vehicle.Car.Chassis.Body.MoveTo(position, orientation);
                vehicle.Car.EnableCar();

                vehicle.Car.Chassis.Body.AllowFreezing = false;  // Freezing makes the car ignore the throttle and brake
            }
            catch (Exception e)
            {
                // Any failure in loading or vehicle setup ends here; fields assigned before the
                // failure keep their values, and vehicle may stay null.
                success = false;
                Log.WriteLine("Error found while creating vehicle. Model filename = " + descriptor.VehicleModelFilename);
                Log.WriteLine(e.ToString());
            }

            return success;
        }

        /// <summary>
        /// Unloads this player's 3D resources.
        /// </summary>
        public void UnloadContent()
        {
            // The car is disabled before the reference is dropped; after this, Update, Render and
            // the physics helpers need LoadContent to run again.
            if (vehicle != null && vehicle.Car != null)
                vehicle.Car.DisableCar();

            model = null;
            reflectionTexture = null;
            vehicle = null;
        }

        public void SetInitialShaderParameters(Vector2 shadowMapPixelSize, Texture2D randomNumbersTexture, TextureCube environmentTexture)
        {
            // Stored before the loop because ReflectionsEnabled checks this field; without it the
            // textures would never be set on the first call.
            this.environmentTexture = environmentTexture;

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // environment maps
                    if (ReflectionsEnabled)
                    {
                        effect.Parameters["ReflectionTexture"].SetValue(reflectionTexture);
                        effect.Parameters["SkyboxTexture"].SetValue(environmentTexture);
                    }
                }
            }
        }

        private void InitDebugRenderProperties()
        {
            RenderPhysicsInfo = false;
            RenderLogicInfo = false;
        }

        private void LoadVehicleDescFromFile()
        {
            vehicleDesc = null;

            // Model filename
            string filename = descriptor.VehicleModelFilename;

            // find the filename of the params we'll read from
            int last_slash = FilenameUtils.FindLastSlash(filename);
            // Example: for "Cars/Red/car" with the last slash at index 8, this gives
            // "Content/Cars/Red/vehicle_params.xml", which the next line converts to backslashes.
            filename = "Content/" + filename.Substring(0, last_slash + 1) + "vehicle_params.xml";
            filename = FilenameUtils.SwitchToBackwardSlash(filename);

            try
            {
                var fileStream = new System.IO.StreamReader(filename);
                var xmlSettings = new System.Xml.XmlReaderSettings();
                xmlSettings.IgnoreComments = true;
                var xmlReader = System.Xml.XmlReader.Create(fileStream, xmlSettings);
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CarDesc));
                // XmlSerializer maps the file onto CarDesc; a missing file or malformed XML throws
                // and is caught below.
                var deserialized = serializer.Deserialize(xmlReader);
                fileStream.Close();
                vehicleDesc = (CarDesc)deserialized;
            }
            catch (Exception)
            {
                // set it to null
                vehicleDesc = null;
            }

            // A failed read ends with the default descriptor, so vehicleDesc is not null after
            // this method.
            if (vehicleDesc == null)
            {
                Log.WriteLine("Error! Something went wrong while loading car descriptor from: " + filename);
                vehicleDesc = CarDesc.GetDefaultCarDesc();
            }

        }

        private void GenerateBoundingSphere()
        {
            // The first pass takes the largest mesh sphere as the starting sphere; the second
            // grows its radius, without moving its centre, so that each mesh sphere fits inside.
            boundingSphere = new BoundingSphere(Vector3.Zero, 0.0f);

            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                if (model.Meshes[i].BoundingSphere.Radius > boundingSphere.Radius)
                    boundingSphere = model.Meshes[i].BoundingSphere;
            }

            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                // Distance from the chosen centre to the far side of this mesh's sphere: a mesh
                // sphere of radius 1 centred 1.5 away from a radius-2 sphere gives 2.5, which
                // becomes the new radius.
                float dist = (model.Meshes[i].BoundingSphere.Center - boundingSphere.Center).Length() + model.Meshes[i].BoundingSphere.Radius;
                boundingSphere.Radius = Math.Max(dist, boundingSphere.Radius);
            }
        }

        private void IdentifyWheelMeshes()
        {
            if (model != null)
            {
                // Slots are 0 rear right, 1 front right, 2 rear left and 3 front left; a slot
                // stays null when the model has no mesh of that name, and Render skips it.
                wheelMeshes = new ModelMesh[4];
                for (int i = 0; i < 4; i++)
                    wheelMeshes[i] = null;

                List<ModelMesh> nonWheelMeshList = new List<ModelMesh>(model.Meshes.Count);
                foreach (ModelMesh mesh in model.Meshes)
                {
                    string meshName = mesh.Name;
                    if (string.Compare(meshName, RearLeftWheelName, StringComparison.OrdinalIgnoreCase) == 0)
                        wheelMeshes[2] = mesh;
                    else if (string.Compare(meshName, RearRightWheelName, StringComparison.OrdinalIgnoreCase) == 0)
                        wheelMeshes[0] = mesh;
                    else if (string.Compare(meshName, FrontLeftWheelName, StringComparison.OrdinalIgnoreCase) == 0)
                        wheelMeshes[3] = mesh;
                    else if (string.Compare(meshName, FrontRightWheelName, StringComparison.OrdinalIgnoreCase) == 0)
                        wheelMeshes[1] = mesh;
                    else
                        nonWheelMeshList.Add(mesh);
                }

                // Every mesh that is not one of the four wheels goes here and is drawn with the
                // car's world matrix.
                nonWheelMeshes = nonWheelMeshList.ToArray();
            }
        }

        /// <summary>
        /// Updates this player state: position, orientation, player state, etc.
        /// </summary>
        /// <param name="deltaTime">Interval of seconds to simulate.</param>
        /// <param name="logicInput">Player input.</param>
        public void Update(float deltaTime, PlayerLogicInput logicInput)
        {
            // A respot moves the body and the track point to the given position but keeps the
            // current orientation; otherwise the pose comes from the physics body.
            if (logicInput.mustRespot == true)
            {
                SetPosition(logicInput.respotPos);
            }
            else
            {
                position = vehicle.Body.Position;
                orientation = vehicle.Body.Orientation;
                trackPoint.UpdatePoint(position);
            }

            UpdateWheelsVisualPositions();
            // Runs before lastVelocity is overwritten at the end, so the wall check sees the
            // previous frame's velocity.
            BackInTrackCollisionForces(deltaTime);

            stats.Update(deltaTime, manager.RaceState, RaceFinished);

            PlayerInput.PlayerInput input = logicInput.playerInput;

            // Below the low forward-speed threshold the foot brake acts as reverse throttle, so
            // holding the brake near rest backs the car up.
            if (vehicle.Car.LongitudinalSpeed < Shared.Utils.MathUtils.ToMs(10.0f) && input.FootBrake > 0.0f)
            {
                vehicle.Car.Throttle = -input.FootBrake;
                vehicle.Car.Brake = 0.0f;
            }
            else if (vehicle.Car.LongitudinalSpeed < Shared.Utils.MathUtils.ToMs(-10.0f))
            {
                // Already moving backwards past the threshold: the brake input keeps driving in
                // reverse and the throttle input becomes the brake, slowing the backwards motion.
                vehicle.Car.Throttle = -input.FootBrake;
                vehicle.Car.Brake = input.Throttle;
            }
            else
            {
                vehicle.Car.Throttle = input.Throttle;
                vehicle.Car.Brake = input.FootBrake;

                // added to simulate slow down if not initing the race. Otherwise players coasts to the right... 
                float tempMaxStaticSpeed = Shared.Utils.MathUtils.ToMs(15.0f);
                // With no input at all and speed below the ToMs(15.0f) threshold, full brake is
                // applied so the car stops instead of rolling on.
                if (input.Throttle == 0.0f && input.FootBrake == 0.0f && vehicle.Car.Speed < tempMaxStaticSpeed)
                {
                    vehicle.Car.Brake = 1.0f;
                }
            }

            vehicle.Car.HandBrake = input.HandBrake;
            // Steering is negated before it reaches the car.
            vehicle.Car.DestSteer = -input.Steer;


            // previousTrackLink is null on the first Update, so no lap can be counted then.
            if(HasCrossedStartLine(previousTrackLink, trackPoint.Link))
            {
                IncreaseLapCount(false);
            }

            // if haven't started the race, then everything measured is 0
            if (currentLap < 0)
            {
                // Before the first crossing all distance and progress values stay zero, so players
                // still behind the line tie at the bottom of the leaderboard.
                lengthRacedInLap = 0.0f;
                totalLengthRaced = 0.0f;
                progressInLap = 0.0f;
                progressInRace = 0.0f;
            }
            else
            {
                float trackLength = manager.TrackLogic.TotalLength;
                int laps = manager.RaceSetupInfo.TotalLaps;

                lengthRacedInLap = trackPoint.GetLapDistance();
                // Example: track length 1000, lap 1 and 250 m into the lap give totalLengthRaced
                // 1250, progressInLap 0.25 and, for 3 laps, progressInRace (1 + 0.25) / 3 ≈ 0.417.
                totalLengthRaced = (currentLap * trackLength) + lengthRacedInLap;
                progressInLap = lengthRacedInLap / trackLength;
                progressInRace = (currentLap + progressInLap) / laps;
            }
            // Saved after the lap check so the next Update compares against this frame's link.
            previousTrackLink = trackPoint.Link;

            if (manager.RaceState == RaceState.Race || manager.RaceState == RaceState.PlayerFinished)
            {
                timeSinceLastMetricsLog += deltaTime;

                if (timeSinceLastMetricsLog >= TimeBetweenMetricLogs)
                {
                    timeSinceLastMetricsLog = 0;
                }
            }

            lastVelocity = vehicle.Body.Velocity;
        }

        public void Render(string techniqueName, BaseCamera camera, List<PairParameterName> parameters)
        {
            // Same matrix as Translation; body meshes use their bone transform times this, while
            // wheels use the per-wheel world matrices from UpdateWheelsVisualPositions.
            Matrix l2w = orientation * Matrix.CreateTranslation(position);

            // Every mesh, wheels included, is raised by the car's VisualHeight along world Y after
            // its world matrix is built.
            Vector3 tempHeight = new Vector3(0.0f, vehicle.Car.VisualHeight, 0.0f);
            foreach (ModelMesh mesh in nonWheelMeshes)
            {
                Matrix world = boneTransforms[mesh.ParentBone.Index] * l2w;
                world.Translation = world.Translation + tempHeight;
                PerpareEffectsForRender(mesh, techniqueName, world, camera, parameters);
                mesh.Draw();
            }

            for (int i = 0; i < 4; ++i)
            {
                ModelMesh mesh = wheelMeshes[i];
                if (mesh != null)
                {
                    Matrix world = wheelsTrans[i];
                    world.Translation = world.Translation + tempHeight;
                    PerpareEffectsForRender(mesh, techniqueName, world, camera, parameters);
                    mesh.Draw();
                }
            }
        }

        public void DebugRender()
        {
            DrawHelper drawer = manager.RaceSetupInfo.Drawer;
            if (RenderPhysicsInfo)
            {
                vehicle.DebugRender(drawer);
            }

            if (RenderLogicInfo)
            {
                Vector3 upOffset = new Vector3(0.0f, 2.0f, 0.0f);
                drawer.DrawPoint(trackPoint.Pos + upOffset, 2.5f, Color.Blue);

                TrackLink link = trackPoint.Link;
                Vector3 a = link.Node1Pos + upOffset;
                Vector3 b = link.Node2Pos + upOffset;
                Color color = Color.Green;
                // Violet marks a track point that lies outside its current link's span, green one
                // that lies inside.
                if (!link.IsPointInLink(trackPoint.Pos))
                {
                    color = Color.Violet;
                }
                drawer.DrawArrow(a, b, color, 0.02f);

                drawer.DrawTextLine("TrackPoint UV Coords = (" + trackPoint.U + ", " + trackPoint.V + ")");
                drawer.DrawTextLine("Current lap = " + currentLap + ", progress in lap/race = " + progressInLap + " / " + progressInRace
                    + "  Lap distance = " + lengthRacedInLap);
            }
        }

        public void SetPosition(Vector3 pos)
        {
            position = pos;
            trackPoint.Set(manager.TrackLogic, pos);
            // The vehicle check lets these overloads run before LoadContent; the pose is then
            // applied when LoadContent creates the body.
            if (vehicle != null)
                vehicle.Body.MoveTo(pos, orientation);
        }

        public void SetPosition(Vector3 pos, Matrix ori)
        {

            position = pos;
            orientation = ori;
            trackPoint.Set(manager.TrackLogic, pos);
            if (vehicle != null)
                vehicle.Body.MoveTo(pos, ori);
        }

        public void SetPosition(Matrix transform)
        {
            Vector3 pos = transform.Translation;
            // The translation is stripped so the remaining matrix serves as a pure orientation.
            transform.Translation = Vector3.Zero;

            SetPosition(pos, transform);
        }

        private bool HasCrossedStartLine(TrackLink previousLink, TrackLink currentLink)
        {
            if (previousLink == null || currentLink == null)
                return false;

            bool crossedTheStartLine = false;
            // Only forward progress counts: the previous link must lead directly into the current
            // one, and the node they share (previous Node2) must be a start-line node. Staying on
            // one link or moving backwards returns false.
            if (previousLink.NextLink == currentLink && previousLink != currentLink)//Current > Previous
            {
                crossedTheStartLine = previousLink.Node2.IsStartLineNode;
            }
            return crossedTheStartLine;
        }

        public void IncreaseLapCount(bool fake)
        {
            // Capped at NumberOfLaps, so calls after the finish change nothing except zeroing
            // progressInLap. The fake flag only goes into the race-finish metrics event.
            if (currentLap < manager.NumberOfLaps)
            {
                ++currentLap;
                Log.Print("Player " + index + " finished Lap " + currentLap + " at time: " + stats.RaceTime);

                
                if (currentLap > 0)
                {
                    // dont count the first start lap time, which is later on decreased from the total time in the player stats.
                    stats.IncreaseLapCount();
                    Metrics.PlayerFinishLapLog log = new Metrics.PlayerFinishLapLog(index, position, stats.RaceTime, (currentLap - 1), stats.LapTimes[currentLap - 1]);
                    Metrics.MetricsManager.Instance.AddEventLog(log);

                    // Reaching NumberOfLaps here is the moment RaceFinished becomes true, so the
                    // race-finish event is logged once.
                    if (currentLap == manager.NumberOfLaps)
                    {
                        Metrics.PlayerFinishRaceLog logRace = new Metrics.PlayerFinishRaceLog(index, position, stats.RaceTime, fake);
                        Metrics.MetricsManager.Instance.AddEventLog(logRace);
                    }
                }                

                // notify event
                if (LapFinishedEvent != null)
                {
                    LapFinishedEvent(this);
                }
            }

            // Reset even when the cap blocks the increase; ForceFinishRace relies on this so its
            // later laps are estimated as whole laps.
            progressInLap = 0;
        }

        public void ForceFinishRace()
        {
            // Players who already finished keep their real times.
            if (RaceFinished)
                return;

            //currentLap is still -1 if the race was never inited.
            if (currentLap < 0)
            {
                currentLap = 0;
            }

            // calculate previous progress per sec, in order to extrapolate
            float ppSec = 0.001f;
            if (progressInRace > 0 && stats.RaceTime > 0)
            {
                // Average race progress per second so far, floored at 0.0001; without progress or
                // time the fallback 0.001 is used.
                ppSec = (progressInRace / stats.RaceTime);
                ppSec = Math.Max(ppSec, 0.0001f);
            }
            // get estimation of time needed...
            float timeEst = ppSec * manager.NumberOfLaps;

            float allLapTime = 0f;
            foreach (float lapTime in stats.LapTimes)
            {
                allLapTime += lapTime;
            }

            // seed for the random number generator
            int seed = (int)(index * stats.RaceTime);
            // Seeded from index and current race time, so the same player and time give the same
            // random sequence.
            Random random = new Random(seed);

            // for each lap will increase the time accordingly, beginning with the time from ppSec.
            while (!RaceFinished)
            {
                // Each pass adds one lap's time, and IncreaseLapCount raises currentLap by one, so
                // the loop ends once NumberOfLaps is reached. Example: progressInRace 0.5 after 60
                // s gives ppSec ≈ 0.00833 and, with 3 laps, timeEst 0.025; a lap half done adds
                // 0.5 / 0.025 = 20 s before the random factor, and each later lap, with
                // progressInLap reset to 0, adds 40 s.
                float addTime = (1 - progressInLap) / timeEst;

                // random factor between 0.95 and 1.05
                float randomFactor = 0.95f + (((float)random.NextDouble()) * 0.1f);
                addTime = addTime * randomFactor;

                // finally add to race time...
                stats.RaceTime += addTime;

                // and increase lap count...
                IncreaseLapCount(true);

                //do not update ppSec nor time est
            }

            // Set directly because the loop only reaches the lap cap and never recomputes
            // progress; this puts the player at full progress for the leaderboard.
            progressInRace = 1;
        }

        public void SetPlayerLeaderboardPosition(int leaderboardPos)
        {
            Log.WriteLine("Manually changing leaderboard position of player " + index + " to " + leaderboardPos);
            // Overwritten by the next Leaderboard.Update whenever the computed rank differs.
            stats.LeaderboardPosition = leaderboardPos;
        }

        private void PerpareEffectsForRender(ModelMesh mesh, string techniqueName, Matrix world, BaseCamera camera, List<PairParameterName> parameters)
        {
            foreach (Effect effect in mesh.Effects)
            {
                // When the effect has no technique of this name, it keeps its current technique.
                EffectTechnique technique = effect.Techniques[techniqueName];
                if (technique != null)
                    effect.CurrentTechnique = technique;

                effect.Parameters["World"].SetValue(world);
                effect.Parameters["View"].SetValue(camera.ViewMatrix);
                effect.Parameters["Projection"].SetValue(camera.ProjMatrix);
                effect.Parameters["DiffuseColor"].SetValue(vehicleColor.ToVector4());

                // Extra parameters are applied after the standard ones, so a pair naming the same
                // parameter takes precedence.
                foreach (PairParameterName pair in parameters)
                    pair.SetParameterToShader(effect);
            }
        }

        public void UpdatePhysicsProperties(CarDesc desc)
        {
            // Reapplies a descriptor to the existing vehicle; LoadContent must have created it,
            // and vehicleDesc itself is not replaced.
            vehicle.SetChassisDim(desc.ChassisDim, desc.VisualHeight);
            vehicle.SetMass(desc.Mass);
            vehicle.SetCoMOffset(desc.CoMOffset);
            vehicle.Car.SetUpCar(desc, PhysicsSystem.CurrentPhysicsSystem.Gravity.Length());
        }

        #region Physics

        public void UpdateWheelsVisualPositions()
        {
            for (int i = 0; i < 4; ++i)
            {
                // Index i here lines up with wheelMeshes[i] in Render.
                wheelsTrans[i] = vehicle.GetWheelWorldTranslation(i);
            }
        }


        private static Vector3[] filterColors = new Vector3[] { new Vector3(1f, 1f, 1f), new Vector3(1f, 0f, 0f), new Vector3(1f, 1f, 0f), new Vector3(0f, 0f, 1f) }; // original, red, yellow, blue

        // check collision forces on ramps, walls and obstacles (only natural coll forces. Not Obj boost)
        private void BackInTrackCollisionForces(float dt)
        {
            //if we are airborne, then quit..
            if (vehicle.Car.NumWheelsOnFloor < 2)
            {
                // With fewer than two wheels on the floor the car is treated as airborne and gets
                // no corrective torque.
                return;
            }

            foreach (CollisionInfo collInfo in vehicle.Collision.Collisions)
            {
                Body body1 = collInfo.SkinInfo.Skin0.Owner;
                Body body2 = collInfo.SkinInfo.Skin1.Owner;
                // check collisions with immovable bodies
                if (body1 == null || body1.Immovable || body2 == null || body2.Immovable)
                {
                    // check the collision normal. Use it only if horizontal, i.e. colliding into a wall not a ramp
                    Vector3 dirToSomeBody = collInfo.DirToBody0;
                    // Normalized so Y is the cosine of the angle to vertical; the test below keeps
                    // contacts at least 60° from vertical.
                    dirToSomeBody.Normalize();
                    if (dirToSomeBody.Y <= 0.5f)
                    {
                        Vector3 dirToSomeBodyNoYComp = new Vector3(dirToSomeBody.X, 0.0f, dirToSomeBody.Z);
                        // Speed into the contact, taken from the previous frame's velocity; the
                        // horizontal direction is not re-normalized, so steeper contacts shrink
                        // it. Only 12 or more triggers the torque.
                        float impactSpeedIntoABody = System.Math.Abs(Vector3.Dot(lastVelocity, dirToSomeBodyNoYComp));
                        if (impactSpeedIntoABody >= 12.0f)
                        {
                            // finally compute the needed force...
                            Vector3 trackForward = trackPoint.Link.Node2Pos - trackPoint.Link.Node1Pos;
                            // The car's forward axis is its local Right vector. A car aligned with
                            // the track gives a factor near 0 and a car crossways gives 1.
                            Vector3 playerForward = orientation.Right;
                            trackForward.Y = 0.0f;
                            trackForward.Normalize();

                            // check how parallel they are.. (perpendicular cases force = 0)
                            float dotProduct = Vector3.Dot(trackForward, playerForward);
                            // Example: a car at 60° to the track gives |dot| 0.5 and factor 0.5;
                            // with impact speed 15 and mass 1000 the torque magnitude is 0.5 × 20
                            // × 15 × 1000 = 150000.
                            float forceFactor = 1.0f - System.Math.Abs(dotProduct);
                            // now finally compute the needed force...
                            float appliedForce = forceFactor * 20f * (impactSpeedIntoABody * vehicle.Body.Mass);

                            // adjust direction depending on the orientation of player vs trackorientation
                            Vector3 cross = Vector3.Cross(trackForward, playerForward);

                            // The sign of the cross product's Y picks the turning direction from
                            // the side of the track direction the car points to.
                            float appliedForceDir = cross.Y > 0.0f ? -1f : 1f;

                            // Each qualifying contact overwrites these values, so when there are
                            // several, the last one in the collision list decides the torque.
                            vehicle.Car.TimeToApplyBackToTrackForce = 0.1f;
                            vehicle.Car.BackToTrackTorque = new Vector3(0f, appliedForceDir * appliedForce, 0f);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
