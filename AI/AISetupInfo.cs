/*
 * Holds the tunable AI parameters, tagged with Category and Description attributes for editing in
 * a property grid. The constructor sets default values and builds one VehicleAIInfo for each
 * vehicle that AvailableVehicles lists under ClassLimitation.AnyCar.
 */
using System.ComponentModel;
using MiniRaceSetupInfo;

namespace AI
{
	public class AISetupInfo
	{
		[Category("FollowRacingLine_UPos")]
		[Description("The time to recalculate the target U pos (in secs)")]
		public float TimeToRecalcTargetUPos { get; set; }
		[Category("FollowRacingLine_UPos")]
		[Description("The maximum width of the track allowed to use when players have skill 0")]
		public float MaxWidthToUseForSkill0 { get; set; }
		[Category("FollowRacingLine_UPos")]
		[Description("The maximum width of the track allowed to use when players have skill 1")]
		public float MaxWidthToUseForSkill1 { get; set; }
		[Category("FollowRacingLine_Spline")]
		[Description("Separation between spline control points")]
		public float SplineControlPointsSeparation { get; set; }
		[Category("FollowRacingLine_Spline")]
		[Description("Total length of predicted path")]
		public float TotalLengthOfPredictedPath { get; set; }
		[Category("FollowRacingLine_Spline")]
		[Description("Fraction of predicted path to arrive to target U pos")]
		public float FractionOfPredPathToYieldUPos { get; set; }
		[Category("FollowRacingLine_Spline")]
		[Description("Separation in between the predicted points")]
		public float SeparationOfPredictedPoints { get; set; }
		[Category("Vehicles")]
		[Description("The different vehicles AI info")]
		public VehicleAIInfo[] VehiclesInfo { get; set; }

		public AISetupInfo()
		{
			this.TimeToRecalcTargetUPos = 10.0f;
			// Per the descriptions, a skill 0 player may use a wider part of the track (0.8) than
			// a skill 1 player (0.2).
			this.MaxWidthToUseForSkill0 = 0.8f;
			this.MaxWidthToUseForSkill1 = 0.2f;
			this.SplineControlPointsSeparation = 5.0f;
			this.TotalLengthOfPredictedPath = 50.0f;
			// With the defaults, the target U position is reached after 0.5 × 50 = 25 along the
			// predicted path.
			this.FractionOfPredPathToYieldUPos = 0.5f;
			this.SeparationOfPredictedPoints = 3.0f;

			var cars = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			this.VehiclesInfo = new VehicleAIInfo[cars.Count];
			for (int i = 0; i < cars.Count; ++i)
			{
				this.VehiclesInfo[i] = new VehicleAIInfo(cars[i]);
			}
		}

		/// <summary>
		/// Searches the list in order, and the first matching entry wins when names repeat. Returns
		/// null when nothing matches.
		/// </summary>
		public VehicleAIInfo FindVehicleInfo(string vehicleName)
		{
			for (int i = 0; i < this.VehiclesInfo.Length; ++i)
			{
				// String equality here is exact and case-sensitive.
				if (this.VehiclesInfo[i].VehicleName == vehicleName)
				{
					return this.VehiclesInfo[i];
				}
			}
			return null;
		}
	}
}
