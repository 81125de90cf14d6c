/*
 * Tracks a career season: race week, points, money, a DCB value, the current car class and the
 * garage. UpdateInfoWithResults is the single entry point after a race. It skips quick races and
 * otherwise scores the zero-based finishing position through the static PointsPerPosition and
 * MoneyPerPosition tables, and adds a per-position DCB offset. Points decide when
 * IsReadyForChallenge opens the class challenge race. A challenge win pays five times the prize,
 * moves CurrentClass up one tier and raises ClassChallengeFinishedEvent, while losing or quitting
 * costs the class winner's points.
 */
using System.Xml.Serialization;
using Shared.Utils;

namespace MiniRaceSetupInfo {
	/// <summary>
	/// Receives the class that was just completed, not the newly unlocked one.
	/// </summary>
	public delegate void ClassChallengeFinished(ClassLimitation finishedClass);

    public class SeasonModeInfo {
		
		/// <summary>
		/// Minimum Points for each class's challenge race; Points carry over after a promotion, so
		/// entering ClassB with 24 points still leaves 36 to go.
		/// </summary>
		public const int PointsToAccessChallengeRaceClassC = 20;
		public const int PointsToAccessChallengeRaceClassB = 60;
		public const int PointsToAccessChallengeRaceClassA = 120;

		public event ClassChallengeFinished ClassChallengeFinishedEvent;


		[XmlIgnore]
		public float[] SeasonDCBOffset {
			get {
				// A new array on every read, indexed by zero-based finishing position, so only
				// positions 0 to 7 have an offset; a win adds 0.025 to DCB and fourth place
				// subtracts 0.010.
				return new float[8] { 0.025f, 0.010f, 0, -0.010f, -0.020f, -0.030f, -0.040f, -0.050f };
		 
			}
		}

		#region Public Methods


        #region Points and money methods

			/// <summary>
			/// Position 0 is the winner; only the top three score in ClassC, four in ClassB and
			/// five in ClassA, and AnyCar scores nothing. Example: ClassB, position 2 gives 2.
			/// </summary>
			public static int PointsPerPosition(ClassLimitation seasonClass, int finishingPosition) {
				
				int points = 0;

				switch (seasonClass) {
					case ClassLimitation.ClassC:
						switch (finishingPosition) {
							case 0:
								points = 4;
								break;
							case 1:
								points = 2;
								break;
							case 2:
								points = 1;
								break;
							default:
								points = 0;
								break;
						}
						break;
					case ClassLimitation.ClassB:
						switch (finishingPosition) {
							case 0:
								points = 6;
								break;
							case 1:
								points = 4;
								break;
							case 2:
								points = 2;
								break;
							case 3:
								points = 1;
								break;
							default:
								points = 0;
								break;
						}
						break;
					case ClassLimitation.ClassA:
						switch (finishingPosition) {
							case 0:
								points = 10;
								break;
							case 1:
								points = 5;
								break;
							case 2:
								points = 3;
								break;
							case 3:
								points = 2;
								break;
							case 4:
								points = 1;
								break;
							default:
								points = 0;
								break;
						}
						break;
					case ClassLimitation.AnyCar:
						points = 0;
						break;
					default:
						points = 0;
						break;
				}

				return points;

			}


		#endregion

        

		/// <summary>
		/// Base prize by position times a class factor, with every place past 6 still earning 500.
		/// Example: ClassA, position 1 gives 5000 × 4 = 20000.
		/// </summary>
		public static int MoneyPerPosition(ClassLimitation seasonClass, int finishingPosition) {
			int money = 0;
			int factor = 1;
			switch (finishingPosition) {
				case 0:
					money = 7500;
					break;
				case 1:
					money = 5000;
					break;
				case 2:
					money = 3500;
					break;
				case 3:
					money = 2500;
					break;
				case 4:
					money = 2000;
					break;
				case 5:
					money = 1500;
					break;
				case 6:
					money = 1000;
					break;
				default:
					money = 500;
					break;
			}


			switch (seasonClass) {
				case ClassLimitation.ClassA:
					factor = 4;
					break;
				case ClassLimitation.ClassB:
					factor = 2;
					break;
				case ClassLimitation.ClassC:
					factor = 1;
					break;
				case ClassLimitation.AnyCar:
					factor = 5;
					break;
				default:
					factor = 0;
					break;
			}
			money *= factor;

			return money;
		}


		public SeasonModeInfo() {
			this.GarageInfo = new GarageInfo();

			this.CurrentWeek = 0;
			this.Money = 0;
			this.Points = 0;
			this.DCB = 0;
			this.CurrentClass = ClassLimitation.ClassC;
		}

		// Are we allowed to enter a class challenge race?
		public bool IsReadyForChallenge() {
			// AnyCar has no threshold, so no challenge is offered once ClassA has been won.
			bool ready = false;
			switch (this.CurrentClass) {
				case ClassLimitation.ClassC:
					ready = this.Points >= PointsToAccessChallengeRaceClassC;
					break;
				case ClassLimitation.ClassB:
					ready = this.Points >= PointsToAccessChallengeRaceClassB;
					break;
				case ClassLimitation.ClassA:
					ready = this.Points >= PointsToAccessChallengeRaceClassA;
					break;
				default:
					ready = false;
					break;
			}
			return ready;
		}

		/// <summary>
		/// Given the results of a race, this method updates the season mode status, points, money, etc
		/// </summary>
		/// <param name="results">The results of a race</param>
		public void UpdateInfoWithResults(EventType eventType, RaceResultsInfo results) {
			// Quick races change nothing, not even the week; every other race uses a week,
			// finished or not.
			if (eventType == EventType.QuickRace) {
				return;
			}


			// Captured first because a challenge win changes CurrentClass below, and rewards must
			// use the class the race was run in.
			var currSeasonClass = CurrentClass;

			this.CurrentWeek++;
			
			if (results.QuitReason == EQuitRaceReason.RaceFinished) {
				// Race was finished. Update money and points status
				int playerPosition = results.PlayerFinishingPos;
				int pointsWon = PointsPerPosition(currSeasonClass, playerPosition);
				int moneyWon = MoneyPerPosition(currSeasonClass, playerPosition);

				// Example in ClassC: a challenge win keeps the 4 points and pays 5 × 7500 = 37500;
				// any other place replaces the points with minus 4 and pays nothing.
				if (eventType == EventType.ChallengeRace) {
					// Challenge race. Check if we won the class or not
					if (playerPosition == 0) {
						// Won the race
						moneyWon = 5* MoneyPerPosition(currSeasonClass, playerPosition);
						// The event fires here, before the new Points and Money are stored, so
						// handlers still see the totals from before this race.
						this.UnlockNextClass();
					}
					else {
						// We didn't win. Lose points and nothing else
						pointsWon = -PointsPerPosition(currSeasonClass, 0);
						moneyWon = 0;
					}
				}


				// No lower bound is applied, so a lost challenge can take Points below zero.
				int newPoints = this.Points + pointsWon;
				int newMoney = this.Money + moneyWon;


				Log.WriteLine(eventType.ToString() + "race (class limitation = " + currSeasonClass.ToString() + "). Player finished " + playerPosition);
				Log.WriteLine("Season mode results: Points: " + this.Points + " + " + pointsWon + " = " + newPoints);
				Log.WriteLine("Season mode results: Money: " + this.Money + " + " + moneyWon + " = " + newMoney);

				this.Points = newPoints;
				this.Money = newMoney;

				// Lower places give negative offsets, so DCB falls as results get worse.
				float dcbSpent = this.SeasonDCBOffset[playerPosition];

				this.DCB += dcbSpent;

			}
			else {
				// Race was not finished
				Log.WriteLine("Season mode race (" + eventType.ToString() + ") not finished. Quit reason = " + results.QuitReason);
				// An unfinished challenge also costs the class winner's points; an unfinished
				// championship race costs only the week.
				if (eventType == EventType.ChallengeRace) {
					int pointsWon = -PointsPerPosition(currSeasonClass, 0);
					int newPoints = this.Points + pointsWon;
					
					Log.WriteLine("Season mode results: Points: " + this.Points + " + " + pointsWon + " = " + newPoints);

					this.Points = newPoints;
				}
			}
		}

		/// <summary>
		/// Gap to the current class threshold, clamped at zero; ClassB with 45 points returns 15.
		/// </summary>
		public int PointsToNextChallengeRace() {
			int pointsDiff = 0;
			switch (this.CurrentClass) {
				case ClassLimitation.ClassC:
					pointsDiff = PointsToAccessChallengeRaceClassC - this.Points;
					break;
				case ClassLimitation.ClassB:
					pointsDiff = PointsToAccessChallengeRaceClassB - this.Points;
					break;
				case ClassLimitation.ClassA:
					pointsDiff = PointsToAccessChallengeRaceClassA - this.Points;
					break;
				default:
					pointsDiff = 0;
					break;
			}

			if (pointsDiff < 0) {
				pointsDiff = 0;
			}

			return pointsDiff;
		}

		#endregion

		#region Public Properties

		public int CurrentWeek { get; set; }

		public int Money { get; set; }
		public int Points { get; set; }
		public ClassLimitation CurrentClass { get; set; }
		public float DCB { get; set; }
		public GarageInfo GarageInfo { get; set; }


		#endregion


		#region Private methods

		/// <summary>
		/// Moves one tier up, ClassC to ClassB to ClassA to AnyCar; at AnyCar the class stays but
		/// the event is still raised.
		/// </summary>
		private void UnlockNextClass() {
			var lastClass = CurrentClass;
			switch (CurrentClass) {
				case ClassLimitation.ClassC:
					CurrentClass = ClassLimitation.ClassB;
					break;
				case ClassLimitation.ClassB:
					CurrentClass = ClassLimitation.ClassA;
					break;
				case ClassLimitation.ClassA:
					CurrentClass = ClassLimitation.AnyCar;
					break;
				default:
					break;
			}

			if (this.ClassChallengeFinishedEvent != null)
				this.ClassChallengeFinishedEvent(lastClass);

		}
		#endregion

    }


	
}
