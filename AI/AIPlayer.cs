/*
 * Drives one AI player per frame. Update copies the game's input into fields, derives the
 * horizontal ground speed, may reroll the attitude, lets every action bid through Evaluate, and
 * runs the winning action, which writes into the output. Actions are built once in the
 * constructor. Switching CurrentAction deactivates the old action and activates the new one.
 * VehicleAIInfo must be set before the first Update with a positive deltaTime, because that call
 * rolls the attitude and reads its chances.
 */
using System;
using Shared.Utils;
using Microsoft.Xna.Framework;

namespace AI
{
	public class AIPlayer
	{
		/// <summary>
		/// The elapsed counter starts at this value, so the first Update with a positive deltaTime
		/// already exceeds it and rolls an attitude.
		/// </summary>
		public const float TimeBetweenAttitudeDecisions = 20.0f;
		public const float AggressiveAttitudeChances = 0.75f;

		//-------------------------------
		//	AI input info
		//-------------------------------
		private float skill = 1.0f;
		private Vector3 position = Vector3.Zero;
		private Matrix orientation;
		private Vector3 velocity = Vector3.Zero;
		private float groundSpeed = 0;

		//-------------------------------
		//	AI state variables
		//-------------------------------
		private float timeSinceLastAttitudeDecision = TimeBetweenAttitudeDecisions;

		//-------------------------------
		//	Internal objects
		//-------------------------------
		private Random rand;
		private DrivingController drivingController;
		private IAction[] actions;
		private IAction currentAction;

		//-------------------------------
		//	Object properties
		//-------------------------------
		public AIManager Manager { get; private set; }
		public VehicleAIInfo VehicleAIInfo { get; internal set; }
		public string VehicleName { get; internal set; }
		public int Index { get; private set; }
		public Vector3 Position { get { return position; } }
		public Matrix Orientation { get { return orientation; } }
		public Vector3 Velocity { get { return velocity; } }
		public float GroundSpeed { get { return groundSpeed; } }
		public float Skill { get { return skill; } set { skill = value; } }
		public Random Rand { get { return rand; } }
		public DrivingController DrivingController { get { return drivingController; } }
		public IAction CurrentAction
		{
			get { return currentAction; }
			protected set
			{
				// Compares references, so picking the same action each frame does not re-run
				// Deactivate and Activate.
				if (currentAction != value)
				{
					if (currentAction != null) currentAction.Deactivate();
					currentAction = value;
					if (currentAction != null) currentAction.Activate();
				}
			}
		}
		public EAttitudeType Attitude { get { return attitude; } }
		private EAttitudeType attitude = EAttitudeType.Aggressive;

		public AIPlayer(int index, AIManager manager)
		{
			Index = index;
			Manager = manager;

			// Seeding with the index gives each player its own random sequence, which repeats the
			// same way on every run.
			rand = new Random(index);
			drivingController = new DrivingController(this);

			CreateActions();
		}

		private void CreateActions()
		{
			actions = new IAction[1];
			actions[0] = new FollowRacingLine(this);
			// Assigning through the property, not the field, so the first action gets its Activate
			// call.
			CurrentAction = actions[0];
		}

		public void Update(float deltaTime, AIPlayerInput input, AIPlayerOutput output)
		{
			//store input info
			position = input.position;
			orientation = input.orientation;
			velocity = input.velocity;
			// Y is dropped so climbing or falling does not count. A velocity of (3, 10, 4) gives a
			// horizontal length of 5 before ToKmh converts it.
			groundSpeed = MathUtils.ToKmh(new Vector3(velocity.X, 0, velocity.Z).Length());
			skill = input.skill;

			UpdateAttitude(deltaTime);

			//choose action to perform
			CurrentAction = SelectAction(input);

			//perform current action based on situation
			currentAction.Update(deltaTime, input, output);
		}

		private void UpdateAttitude(float deltaTime)
		{
			timeSinceLastAttitudeDecision += deltaTime;
			if (timeSinceLastAttitudeDecision > TimeBetweenAttitudeDecisions)
			{
				//randomly decide our attitude
				float rnd = (float)rand.NextDouble();
				// The chance comes from the vehicle info, not from the class constant. With a
				// chance of 0.75, a roll of 0.4 gives Aggressive and a roll of 0.9 gives Coward.
				if (rnd < this.VehicleAIInfo.AggressiveAttitudeChances) attitude = EAttitudeType.Aggressive;
				else attitude = EAttitudeType.Coward;

				timeSinceLastAttitudeDecision = 0;
			}
		}

		public void DebugRender()
		{
			//draw route and control points
			if (currentAction != null) currentAction.DebugRender();
		}

		public void Release()
		{
			Manager = null;
			VehicleAIInfo = null;
			rand = null;
			drivingController = null;
			currentAction = null;
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].Release();
				actions[i] = null;
			}
			actions = null;
		}

		//-------------------------------
		//	Actions methods
		//-------------------------------

		private IAction SelectAction(AIPlayerInput input)
		{
			// An action must score strictly above 0 to be chosen. If every score is 0 or less,
			// null is returned. On a tie the earlier action in the array is kept.
			float topValue = 0;
			IAction topAction = null;
			foreach (IAction action in actions)
			{
				float value = action.Evaluate(input);
				if (value > topValue)
				{
					topValue = value;
					topAction = action;
				}
			}
			return topAction;
		}
	}
}
