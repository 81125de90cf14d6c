/*
 * Runs the AI players for one race. The constructor builds one AIPlayer per race slot and stores
 * each slot's vehicle name. LoadConfig reads the shared AI settings and gives each player the
 * vehicle block that matches its vehicle. Update then steps each player with the input and output
 * entries at its own index. The settings, plus each vehicle's parameters and speed curve, are
 * registered with the in-game live editor and unregistered when the config is replaced or the
 * manager is released. Call LoadConfig before Update, because players only get their VehicleAIInfo
 * there.
 */
using System.Collections.ObjectModel;
using MiniRaceSetupInfo;
using Shared.Graphics;
using Shared.Utils;
using Shared.LiveParamsEditor;

namespace AI
{
    public class AIManager
    {
        /// <summary>
        /// Relative path that LoadConfig hands to GenericIO.
        /// </summary>
        public const string AIConfigFilename = "Content\\AIConfig.xml";

        private AIPlayer[] players;
        /// <summary>
        /// Stays null until LoadConfig runs; Release tests it because UnregisterTweakParams walks
        /// its VehiclesInfo list.
        /// </summary>
        private AISetupInfo aiConfig;
        private AIManagerInput input;
        private AIManagerOutput output;

        public AIManager(RaceSetupInfo raceSetupInfo, AIManagerInput input, AIManagerOutput output)
        {
            this.input = input;
            this.output = output;
            DrawHelper = raceSetupInfo.Drawer;
            this.players = new AIPlayer[raceSetupInfo.NumberOfPlayers];
            for (int i = 0; i < this.players.Length; i++)
            {
                // Each player gets its slot index and a back-reference to this manager, through
                // which it reads AIConfig and DrawHelper.
                this.players[i] = new AIPlayer(i, this);
                this.players[i].VehicleName = raceSetupInfo.PlayerInfos[i].Vehicle.Name;
            }
        }

        public void Release()
        {
            if (this.aiConfig != null)
            {
                UnregisterTweakParams();
            }

            foreach (AIPlayer player in this.players)
            {
                player.Release();
            }
            this.players = null;
            this.output = null;
            this.input = null;
            this.aiConfig = null;
            this.DrawHelper = null;
        }
        /// <summary>
        /// Uses the arrays passed in, not the ones kept from the constructor; both must hold at
        /// least one entry per player, matched by index.
        /// </summary>
        public void Update(AIManagerInput input, AIManagerOutput output)
        {
            for (int i = 0; i < this.players.Length; i++)
            {
                this.players[i].Update(input.deltaTime, input.playerInputs[i], output.playerOutputs[i]);
            }
        }

        public void DebugRender()
        {
            if (!DebugRenderAI)
            {
                return;
            }

            foreach (AIPlayer player in this.players)
            {
                player.DebugRender();
            }
        }

        #region Properties

        public AISetupInfo AIConfig
        {
            get
            {
                return aiConfig;
            }
        }

        public ReadOnlyCollection<AIPlayerInput> Inputs
        {
            get
            {
                // ReadOnlyCollection wraps the array instead of copying it, so the view shows
                // later writes to the entries; each get makes a new wrapper.
                return new ReadOnlyCollection<AIPlayerInput>(this.input.playerInputs);
            }
        }

        public ReadOnlyCollection<AIPlayerOutput> Outputs
        {
            get
            {
                return new ReadOnlyCollection<AIPlayerOutput>(this.output.playerOutputs);
            }
        }

        public ReadOnlyCollection<AIPlayer> Players
        {
            get
            {
                return new ReadOnlyCollection<AIPlayer>(this.players);
            }
        }
       
        public DrawHelper DrawHelper
        {
            private set;
            get;
        }

        public bool DebugRenderAI
        {
            set;
            get;
        }
        #endregion

        #region Public Methods
        public AIPlayerOutput GetAIPlayerOutput(int index)
        {
            return this.output.playerOutputs[index];
        }

        public AIPlayerInput GetAIPlayerInput(int index)
        {
            return this.input.playerInputs[index];
        }

        public AIPlayer GetAIPlayer(int index)
        {
            return this.players[index];
        }

        public void LoadConfig()
        {
            AISetupInfo newConfig = GenericIO<AISetupInfo>.Load(AIConfigFilename);
            // If the load yields null, a default-constructed AISetupInfo is used instead.
            if (newConfig == null)
            {
                newConfig = new AISetupInfo();
            }

            // The old registrations are removed while aiConfig still points at the old settings,
            // because their keys are built from the old vehicle names.
            if (this.aiConfig != null)
            {
                UnregisterTweakParams();
            }

            this.aiConfig = newConfig;

            RegisterTweakParams();

            for (int i = 0; i < this.players.Length; i++)
            {
                VehicleAIInfo info = aiConfig.FindVehicleInfo(this.players[i].VehicleName);
                if (info == null)
                {
                    // A vehicle with no matching entry falls back to the first entry, so the
                    // config must hold at least one.
                    info = aiConfig.VehiclesInfo[0];
                }

                this.players[i].VehicleAIInfo = info;
            }
        }
        #endregion Public Methods

        private void RegisterTweakParams()
        {
            LiveEditorInGameManager manager = LiveEditorInGameManager.Instance;
            
            // The keys are "AI Config" plus, for each vehicle, "AI Params " and "AngVel vs Speed "
            // followed by its name; UnregisterTweakParams must rebuild exactly the same strings.
            manager.RegisterObject("AI Config", this.aiConfig, OnAIConfigChanged);

            foreach (VehicleAIInfo info in aiConfig.VehiclesInfo)
            {
                string key = "AI Params " + info.VehicleName;
                manager.RegisterObject(key, info, OnAIConfigChanged);

                string curveKey = "AngVel vs Speed " + info.VehicleName;
                manager.RegisterCurve(curveKey, info.CurvatureVsSpeed, OnAIConfigChanged);
            }
        }

        private void UnregisterTweakParams()
        {
            LiveEditorInGameManager manager = LiveEditorInGameManager.Instance;

            manager.UnregisterObject("AI Config");

            foreach (VehicleAIInfo info in aiConfig.VehiclesInfo)
            {
                string key = "AI Params " + info.VehicleName;
                manager.UnregisterObject(key);

                string curveKey = "AngVel vs Speed " + info.VehicleName;
                manager.UnregisterCurve(curveKey);
            }
        }

        public void OnAIConfigChanged(object changedObject)
        {
        }
    }
}
