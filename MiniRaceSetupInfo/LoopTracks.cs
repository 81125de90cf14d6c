/*
 * Runs an unattended benchmark driving every track with every AnyCar vehicle as two-lap AI-only
 * quick races. PrepareRaceSetupInfo fills a RaceSetupInfo for the combination at currIteration,
 * and RaceFinished stores its times, rewrites the results file and advances. After a full pass,
 * skill rises by SkillInc, the times are cleared and a new timestamped file name is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using Shared.Audio;
using Shared.Input;
using Shared.GUI2D;

using Shared.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

namespace MiniRaceSetupInfo {
	public class LoopTracks {
		/// <summary>
		/// Skill runs 0, 0.25, 0.5, 0.75, 1.0, then back to 0.
		/// </summary>
		private const float SkillInc = 0.25f;
		private string filename;
		private AIDifficulty difficulty;
		private float skill;
		private List<IterationInfo> iterations;

		/// <summary>
		/// Index into iterations of the combination being raced; wraps to 0 after the last.
		/// </summary>
		private int currIteration;


		public AIDifficulty Difficulty { get { return difficulty; } set { difficulty = value; } }
		public List<IterationInfo> Iterations { get { return iterations; } set { iterations = value; } }
		
		public LoopTracks() {
			var tracks = AvailableTracks.Tracks;
			var vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			// Track-major order: every vehicle on the first track, then the next track; skill is
			// still 0 here.
			iterations = new List<IterationInfo>(tracks.Count*vehicles.Count);
			foreach (TrackDesc track in tracks) {
				foreach (VehicleDesc vehicle in vehicles) {
					iterations.Add(new IterationInfo(track.Name, vehicle.Name, skill));
				}
			}

			filename = GenerateValidFilename();
		}


		private string GenerateValidFilename() {
			DateTime t = DateTime.Now;
			// Skill as a whole percentage, so 0.25 gives a name starting LoopInfo_25_, followed by
			// unpadded date and time parts.
			int skillInt = (int)(100 * skill);

			return "LoopInfo_" + skillInt + "_" + t.Year + "_" + t.Month + "_" + t.Day + "_" + t.Hour + "_" + t.Minute +"_" + t.Second + ".txt";
		}

		/// <param name="setupInfo">Setup races and AI difficulty</param>
		public void PrepareRaceSetupInfo(RaceSetupInfo setupInfo) {
			setupInfo.AIDifficulty = difficulty;
			setupInfo.ClassLimitation = ClassLimitation.AnyCar;
			setupInfo.EventType = EventType.QuickRace;
			setupInfo.InitialSkill = skill;
			setupInfo.TotalLaps = 2;


			// A profile already on the setup is kept; only a missing one is created.
			if (setupInfo.UserProfile == null) {
				setupInfo.UserProfile = new UserProfile();
				setupInfo.UserProfile.Name = "Loop";
				setupInfo.UserProfile.Options = new GameOptions();
			}
			

			// Set track
			foreach (TrackDesc track in AvailableTracks.Tracks) {
				// Matched by name; if nothing matches, TrackFilename keeps its earlier value.
				if (track.Name == iterations[currIteration].track) {
					setupInfo.TrackFilename = track.TrackFilename;
					break;
				}
			}

			// Set vehicle
			var player = new PlayerDesc[1];
			player[0] = new PlayerDesc();
			player[0].CareerModeDifficulty = difficulty;
			player[0].Name = "Loop";
			player[0].IsHumanPlayer = false;
			player[0].InputType = InputType.Invalid;

			var vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			foreach (var vehicle in vehicles) {
				if (vehicle.Name == iterations[currIteration].vehicle) {
					player[0].Vehicle = vehicle.Clone();
					break;
				}
			}

			setupInfo.PlayerInfos = player;
			setupInfo.UserProfile.PlayerDesc = player[0];


			setupInfo.LoopingTracks = this;
		}

		public void RaceFinished(float raceTime, List<float> lapTimes) {
			
			// IterationInfo is a struct, so the copy must be written back for raceTime to stick;
			// lapTimes is a shared list and changes either way.
			var oldInfo = iterations[currIteration];
			foreach (float lapTime in lapTimes) {
				oldInfo.lapTimes.Add(lapTime);
			}

			oldInfo.raceTime += raceTime;
			iterations[currIteration] = oldInfo;

			// With no container the file opens relative to the working directory and is rewritten
			// in full after every race.
			SaveToFile(null);

			// With 3 tracks and 4 vehicles, the twelfth race wraps the index to 0; the save above
			// ran first, so that file keeps the old skill.
			currIteration = (currIteration + 1) % iterations.Count;
			if (currIteration == 0) {
				
				if (skill >= 1.0f) {
					skill = 0f;
				}
				else {
					skill += SkillInc;
				}
				
				ResetIterations();
				filename = GenerateValidFilename();
			}
		}

		public void SaveToFile(StorageContainer container) {
			Stream stream;
			
			if (container != null)
				stream = container.OpenFile(filename, FileMode.Create);
			else
				stream = File.Open(filename, FileMode.Create);
			
			StreamWriter writer = new StreamWriter(stream);

			string column_names = "Track Name\tVehicle Name\tSkill\tTotal Time\tNum Laps\tLap Times" + "\n";
			writer.Write(column_names);

			for (int i = 0; i < iterations.Count; i++) {
				var curr = iterations[i];
				// Stamps the current skill into every entry, which otherwise keeps its
				// construction value.
				curr.skill = skill;
				iterations[i] = curr;

				string cvs_line = iterations[i].ToCVSLine();
				writer.Write(cvs_line);
			}

			writer.Close();
			stream.Close();
		}

		private void ResetIterations() {
			for (int i = 0; i < iterations.Count; i++) {
				var curr = iterations[i];
				curr.lapTimes.Clear();
				curr.raceTime = 0;
				iterations[i] = curr;
			}
		}

		public struct IterationInfo {
			public string track;
			public string vehicle;
			// All and total lap times
			public List<float> lapTimes;
			public float raceTime;
			public float skill;

			public IterationInfo(string trackName, string vehicleName, float skill) {
				this = new IterationInfo();
				this.track = trackName;
				this.vehicle = vehicleName;
				this.lapTimes = new List<float>();
				this.raceTime = 0;
				this.skill = skill;
			}

			public string ToCVSLine() {
				// One tab-separated row: track, vehicle, skill, total time, lap count, then each
				// lap, with floats in the current culture.
				string cvs_line = track + '\t' + vehicle + '\t' + skill.ToString() + '\t' + raceTime.ToString() + '\t' + lapTimes.Count;
				foreach(float lapTime in lapTimes) {
					cvs_line += '\t' + lapTime.ToString();
				}
				cvs_line += '\n';

				return cvs_line;
			}
		}

	}


}
