/*
 * Tests of the setup code cover several areas. User profiles are saved into a storage container
 * and loaded back, and season results become points, money and skill. Class challenges promote or
 * cost points, and the track loop steps through every car on each track. The container tests share
 * one folder under the saved-games path. xUnit makes a new instance for each test and calls
 * Dispose afterwards, so the folder is deleted after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using MiniRaceSetupInfo;
using Shared.GUI2D;
using Shared.Input;
using Xunit;

namespace MiniRace.Tests
{
    public class SetupInfoTests : IDisposable
    {
        /// <summary>
        /// The container named "MiniRaceTests" in OpenContainer lives in this folder, which Dispose
        /// removes.
        /// </summary>
        static readonly string ContainerFolder = Path.Combine(GameTests.SavedGames, "MiniRaceTests");

        static StorageContainer OpenContainer()
        {
            // The GUI audio manager is built from the project's sound files before any profile is
            // loaded.
            GUIAudioManager.Create("Content/SoundFX/MiniRace.xgs", "Content/SoundFX/Wave Bank.xwb", "Content/SoundFX/Sound Bank.xsb");
            // Each Begin call's result goes straight to its End call, so the device and container
            // are opened synchronously.
            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
            return device.EndOpenContainer(device.BeginOpenContainer("MiniRaceTests", null, null));
        }

        public void Dispose()
        {
            if (Directory.Exists(ContainerFolder))
            {
                Directory.Delete(ContainerFolder, true);
            }
            GameTests.DeleteIfEmpty(ContainerFolder);
        }

        [Fact]
        public void ProfileSavedToTheContainerLoadsBackWithOptionsGarageAndMoney()
        {
            StorageContainer container = OpenContainer();
            // Loading creates the profile if it is absent, as the next test shows; ResetSeasonMode
            // then gives it a known season before the values below are set.
            UserProfile profile = UserProfile.LoadUserProfile(container, "Saved", InputType.Keyboard);
            profile.ResetSeasonMode();
            profile.Options.FXVolume = 30;
            profile.Options.MusicVolume = 70;
            profile.SeasonModeInfo.Money = 12345;
            profile.SeasonModeInfo.GarageInfo.OwnedCars.Add(AvailableVehicles.GetVehicleInfo("Harris Bravo"));
            // Index 1 is the car added just above; the starting car, Maxi City GT, is at index 0.
            profile.SeasonModeInfo.GarageInfo.SelectedCarIndex = 1;
            profile.SaveProfile();
            // Resetting the player volume shows that loading sets it: a music volume of 70 becomes
            // 0.7.
            MediaPlayer.Volume = 1;

            // The loaded profile takes the input type passed here, not the Keyboard it was saved
            // with.
            UserProfile loaded = UserProfile.LoadUserProfile(container, "Saved", InputType.GamePadTwo);

            Assert.Equal(30, loaded.Options.FXVolume);
            Assert.Equal(70, loaded.Options.MusicVolume);
            Assert.Equal(0.7f, MediaPlayer.Volume, 3);
            Assert.Equal(12345, loaded.SeasonModeInfo.Money);
            Assert.Equal(new[] { "Maxi City GT", "Harris Bravo" }, loaded.SeasonModeInfo.GarageInfo.OwnedCars.ConvertAll(c => c.Name));
            // The player's vehicle follows SelectedCarIndex, which was set to 1.
            Assert.Equal("Harris Bravo", loaded.PlayerDesc.Vehicle.Name);
            Assert.Equal(InputType.GamePadTwo, loaded.InputType);
            Assert.False(loaded.MustSaveNextUpdate);
        }

        [Fact]
        public void MissingProfileIsCreatedAndWrittenOnTheNextUpdate()
        {
            StorageContainer container = OpenContainer();
            // A fresh GUID makes the name unique, so no saved profile exists for it.
            string name = "Newcomer" + Guid.NewGuid().ToString("N");

            UserProfile profile = UserProfile.LoadUserProfile(container, name, InputType.Keyboard);

            Assert.Equal(name, profile.Name);
            Assert.Equal(ClassLimitation.ClassC, profile.SeasonModeInfo.CurrentClass);
            Assert.Equal("Maxi City GT", profile.PlayerDesc.Vehicle.Name);
            // A second load still flags the save, so nothing was written yet. After Update, a load
            // no longer flags it.
            Assert.True(UserProfile.LoadUserProfile(container, name, InputType.Keyboard).MustSaveNextUpdate);
            profile.Update();
            Assert.False(UserProfile.LoadUserProfile(container, name, InputType.Keyboard).MustSaveNextUpdate);
        }

        /// <summary>
        /// Builds a finished-race result; position 0 is a win, as the challenge test shows.
        /// </summary>
        static RaceResultsInfo Finished(int position)
        {
            return new RaceResultsInfo { QuitReason = EQuitRaceReason.RaceFinished, PlayerFinishingPos = position };
        }

        [Fact]
        public void SeasonRaceAwardsPointsMoneyAndSkillByClassAndPosition()
        {
            var season = new SeasonModeInfo { CurrentClass = ClassLimitation.ClassB };

            // In class B, position 1 in a championship race, a quick race at position 0 and a
            // default (unfinished) championship result go in turn.
            season.UpdateInfoWithResults(EventType.ChampionshipRace, Finished(1));
            season.UpdateInfoWithResults(EventType.QuickRace, Finished(0));
            season.UpdateInfoWithResults(EventType.ChampionshipRace, new RaceResultsInfo());

            Assert.Equal(2, season.CurrentWeek);
            Assert.Equal(4, season.Points);
            Assert.Equal(10000, season.Money);
            Assert.Equal(0.010f, season.DCB, 5);
            // With 4 points earned, 56 more are reported before the next challenge race.
            Assert.Equal(56, season.PointsToNextChallengeRace());
        }

        [Fact]
        public void WinningAChallengePromotesTheClassAndLosingOrLeavingItCostsTheWinnersPoints()
        {
            // The class starts at C here, since the win below promotes to B and reports C as
            // finished. With 20 points the challenge can be entered.
            var season = new SeasonModeInfo { Points = 20 };
            var finishedClasses = new List<ClassLimitation>();
            season.ClassChallengeFinishedEvent += c => finishedClasses.Add(c);
            Assert.True(season.IsReadyForChallenge());

            // A win moves the class to B and raises the finished event once with the old class. It
            // also adds 4 to the 20 points and pays 5 × 7500.
            season.UpdateInfoWithResults(EventType.ChallengeRace, Finished(0));

            Assert.Equal(ClassLimitation.ClassB, season.CurrentClass);
            Assert.Equal(ClassLimitation.ClassC, Assert.Single(finishedClasses));
            Assert.Equal(24, season.Points);
            Assert.Equal(5 * 7500, season.Money);
            Assert.False(season.IsReadyForChallenge());

            // Position 3 loses 6 points (24 to 18), pays nothing and keeps class B.
            season.UpdateInfoWithResults(EventType.ChallengeRace, Finished(3));

            Assert.Equal(18, season.Points);
            Assert.Equal(5 * 7500, season.Money);
            Assert.Equal(ClassLimitation.ClassB, season.CurrentClass);

            // Leaving from the menu costs 6 points too, 18 to 12, again with no money.
            season.UpdateInfoWithResults(EventType.ChallengeRace, new RaceResultsInfo { QuitReason = EQuitRaceReason.ExitFromMenu });

            Assert.Equal(12, season.Points);
            Assert.Equal(5 * 7500, season.Money);
        }

        [Fact]
        public void LoopTracksStepsThroughEveryCarOnEachTrackThenRaisesTheSkill()
        {
            // The one-second margin keeps files written during this test inside the cleanup's
            // write-time filter.
            DateTime start = DateTime.Now.AddSeconds(-1);
            var loop = new LoopTracks();
            var setup = new RaceSetupInfo();
            int vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar).Count;
            var seen = new List<string>();

            // Each pass prepares a race, records its track and first car, then reports a finished
            // race with 60 and {30, 30}; every prepared race still has skill 0.
            for (int i = 0; i < loop.Iterations.Count; i++)
            {
                loop.PrepareRaceSetupInfo(setup);
                seen.Add(setup.TrackFilename + "|" + setup.PlayerInfos[0].VehicleName);
                Assert.Equal(0f, setup.InitialSkill);
                loop.RaceFinished(60f, new List<float> { 30f, 30f });
            }
            // One more prepare after a full loop shows the state it leaves: skill raised to 0.25.
            loop.PrepareRaceSetupInfo(setup);
            // LoopInfo_ text files in the working folder written since the test began are removed.
            foreach (string file in Directory.GetFiles(".", "LoopInfo_*.txt"))
            {
                if (File.GetLastWriteTime(file) >= start)
                {
                    File.Delete(file);
                }
            }

            // Distinct track and car pairs number tracks times cars, so every car is run on every
            // track.
            Assert.Equal(AvailableTracks.Tracks.Count * vehicles, new HashSet<string>(seen).Count);
            // Cars change before tracks: entry 1 is the first track's second car, and entry
            // `vehicles` is the second track's first car.
            Assert.Equal(AvailableTracks.Tracks[0].TrackFilename + "|Harris Sport", seen[1]);
            Assert.Equal(AvailableTracks.Tracks[1].TrackFilename + "|Maxi City GT", seen[vehicles]);
            Assert.Equal(0.25f, setup.InitialSkill);
            Assert.Equal(2, setup.TotalLaps);
            Assert.False(setup.PlayerInfos[0].IsHumanPlayer);
            Assert.Equal(InputType.Invalid, setup.PlayerInfos[0].InputType);
            // The setup holds a different vehicle instance from the one AvailableVehicles returns
            // for that name.
            Assert.NotSame(AvailableVehicles.GetVehicleInfo(setup.PlayerInfos[0].VehicleName), setup.PlayerInfos[0].Vehicle);
        }
    }
}
