/*
 * Keeps one player's saved profile (name, options, player description and season progress) in an
 * XML file named after the user inside a storage container. LoadUserProfile either reads that file
 * or builds a new profile. It then restores what the XML leaves out, such as car icons and the
 * player's current vehicle, and applies the saved volumes. Saving is deferred: setting
 * MustSaveNextUpdate makes the next Update call write the file.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Shared.Utils;
using Shared.Input;
using Shared.GUI2D;

namespace MiniRaceSetupInfo
{
	/// <summary>
	/// This class has info like the user name, user preferences, saved championships results, etc.
	/// </summary>
	public class UserProfile
	{
		private StorageContainer container = null;
		private string name;
		private GameOptions options;
		private PlayerDesc playerDesc;
		private SeasonModeInfo seasonModeInfo;
		private InputType inputType;

		/// <summary>
		/// Required for serialization
		/// </summary>
		public UserProfile() { }

		
		/// <summary>
		/// A new profile marks itself for saving. Update writes it only if a container is attached
		/// by then; otherwise the flag is cleared without writing.
		/// </summary>
		public UserProfile(string name)
		{
			this.name = name;
			this.options = new GameOptions();
			this.playerDesc = new PlayerDesc();
			this.playerDesc.Name = name;
			this.playerDesc.IsHumanPlayer = true;
			MustSaveNextUpdate = true;
		}

		/// <summary>
		/// Call once per frame at update time 
		/// </summary>
		public void Update()
		{
			if (MustSaveNextUpdate)
			{
				SaveProfile();
				MustSaveNextUpdate = false;
			}
		}

		public string Name 
		{ 
			get { return name; }
			set { name = value; }
		}
		public GameOptions Options {
			get { return options; } 
			set { options = value; }
		}
		public PlayerDesc PlayerDesc {
			get { return playerDesc; }
			set { playerDesc = value; }
		}
		public SeasonModeInfo SeasonModeInfo { 
			get { return seasonModeInfo; } 
			set { seasonModeInfo = value; }
		}
		[XmlIgnore]
		public InputType InputType { 
			get{ return inputType; } 
			set { inputType = value; }
		}
		[XmlIgnore]
		public bool MustSaveNextUpdate { get; set; }
		[XmlIgnore]
		public StorageContainer StorageContainer { 
			get { return container; } 
			set { container = value; } 
		}

		public static UserProfile LoadUserProfile(StorageContainer container, string userName, InputType inputType)
		{
			UserProfile up = null;
			
			if (container != null)
			{
				// The file name is userName plus .xml, and SaveProfile builds the same name from
				// Name, so a renamed profile is saved to a different file.
				string fileName = userName + ".xml";
				up = GenericIO<UserProfile>.Load(container, fileName);
			}

			if (up == null)
			{
				up = new UserProfile(userName);
			}

			// Runs for both loaded and new profiles. Container and input type are set afterwards
			// because the XML does not store them.
			up.FixUpAfterLoading();
			up.StorageContainer = container;
			up.InputType = inputType;

			return up;
		}

		protected void FixUpAfterLoading()
		{
			if (options == null)
			{
				options = new GameOptions();
			}

			if (playerDesc == null)
			{
				playerDesc = new PlayerDesc();
			}

			if( seasonModeInfo == null)
			{
				CreateSeasonModeInfo();
			}

			// Icons are not stored in the XML, so each owned car takes the icon of the catalog
			// entry with the same display name. This copies whatever the catalog holds at this
			// moment, which is null if LoadVehicleIcons has not run yet.
			ReadOnlyCollection<VehicleDesc> vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			GarageInfo garageInfo = seasonModeInfo.GarageInfo;

			//Fix-up the owned car lits so that the icons are properly referenced
			for (int i = 0; i < garageInfo.OwnedCars.Count; i++)
			{
				for (int j = 0; j < vehicles.Count; j++)
				{
					if (garageInfo.OwnedCars[i].Name == vehicles[j].Name)
					{
						garageInfo.OwnedCars[i].Icon = vehicles[j].Icon;
						break;
					}
				}
			}

			//Fix-up the selected car. Get the reference from the owned cars list.
			VehicleDesc selectedCar = seasonModeInfo.GarageInfo.SelectedCar;
			if (selectedCar != null)
			{
				// With no selected car, the player keeps the vehicle the PlayerDesc constructor
				// chose, which is the first catalog entry.
				playerDesc.Vehicle = selectedCar;
			}

			// Volumes are divided by 100 for the audio manager, so 80 becomes 0.8.
			GUIAudioManager.Instance.SetFXVolume(options.FXVolume / 100f);
			GUIAudioManager.Instance.SetMusicVolume(options.MusicVolume / 100f);
		}

		public void ResetSeasonMode()
		{
			CreateSeasonModeInfo();
		}

		protected void CreateSeasonModeInfo()
		{
			seasonModeInfo = new SeasonModeInfo();

			ReadOnlyCollection<VehicleDesc> vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			// Each new season starts with one car. That car is the first catalog object itself, so
			// setting ColorIndex to 0 also resets that entry's default color.
			seasonModeInfo.GarageInfo.OwnedCars.Add(vehicles[0]);
			seasonModeInfo.GarageInfo.OwnedCars[0].ColorIndex = 0;
		}

		public void SaveProfile()
		{
			if (container != null)
			{
				string fileName = name + ".xml";
				GenericIO<UserProfile>.Save(this, container, fileName);
			}
		}
	}
}
