/*
 * Holds the cars a player owns and the index of the selected one. SelectedCar is skipped by XML
 * serialization and is always derived from that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MiniRaceSetupInfo
{
	public class GarageInfo
	{
		private List<VehicleDesc> ownedCars;
		private int selectedCarIndex;

		public GarageInfo()
		{
			ownedCars = new List<VehicleDesc>();
		}

		public List<VehicleDesc> OwnedCars 
		{
			get { return ownedCars; }
			set { ownedCars = value; }
		}
		public int SelectedCarIndex 
		{
			get { return selectedCarIndex; } 
			// Wraps the index into range: with three cars, 3 becomes 0 and any negative value
			// becomes 2, while an empty garage always stores 0.
			set 
			{
				if (OwnedCars.Count > 0)
				{
					if (value >= 0)
					{
						selectedCarIndex = value % OwnedCars.Count;
					}
					else
					{
						selectedCarIndex = OwnedCars.Count - 1;
					}
				}
				else
				{
					selectedCarIndex = 0;
				}	 
			}
		}
		[XmlIgnore]
		public VehicleDesc SelectedCar 
		{ 
			get 
			{
				if (selectedCarIndex >= 0 && selectedCarIndex < ownedCars.Count)
				{
					return ownedCars[selectedCarIndex];
				}
				else 
				{	
				    return null;
				}
			}
		}
	}
}
