using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Shared.Input;

namespace MiniRaceSetupInfo
{
	/// <summary>
	/// Stores information about the car (couldnt't call it cardesc, because it would be agains racedesc).
	/// Will be passed to the setup screen, will be used in practice and race screens.
	/// </summary>
	public class PlayerDesc
	{
		/// <summary>
		/// Defaults to the first catalogue car. Name is an empty string so that serialization and
		/// display never see null.
		/// </summary>
		public PlayerDesc()
		{
			Name = "";
			IsHumanPlayer = false;
			CareerModeDifficulty = AIDifficulty.Medium;
			InputType = InputType.Invalid;
			ReadOnlyCollection<VehicleDesc> vehicles = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
			Vehicle = vehicles[0];
		}

		/// <summary>
		/// This is a shallow copy, so the clone shares the same VehicleDesc. A colour change on one
		/// player's car shows on the other.
		/// </summary>
		public PlayerDesc Clone()
		{
			return (PlayerDesc)this.MemberwiseClone();
		}

		public string Name { get; set; }
		public bool IsHumanPlayer { get; set; }
		public AIDifficulty CareerModeDifficulty { get; set; }

		[XmlIgnore]
		public InputType InputType { get; set; }
		[XmlIgnore]
		public VehicleDesc Vehicle { get; set; }
		[XmlIgnore]
		public string VehicleName { get { return Vehicle.Name; } }
		[XmlIgnore]
		public string VehicleModelFilename { get { return Vehicle.ModelFilename; } }
		[XmlIgnore]
		public Model VehicleModel { get { return Vehicle.Model; } }
		/// <summary>
		/// Derived from the model path. For example, "Vehicles\\Mini\\Mini" becomes
		/// "Vehicles\\Mini\\Mini_Reflection". It throws if Vehicle is null.
		/// </summary>
		[XmlIgnore]
		public string ReflectionTextureFilename 
		{
			get 
			{
				string reflectionFilename = Vehicle.ModelFilename;
				reflectionFilename += "_Reflection";
				return reflectionFilename;
			}
		}
	}
}
