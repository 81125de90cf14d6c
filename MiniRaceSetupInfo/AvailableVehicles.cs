/*
 * Holds the static catalog of nine cars, three per class, and the fifteen selectable paint colors,
 * with helpers that filter, look up and pick cars and colors for races. Every helper hands out the
 * same VehicleDesc objects from the catalog, so a changed ColorIndex or a loaded Icon is seen by
 * all later callers. AssignUniqueColorsForCars rewrites the colors of AI cars in a race setup so
 * that they avoid colors already taken.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;
using Shared.Utils;

namespace MiniRaceSetupInfo
{
	public class AvailableVehicles
	{
		private static List<VehicleDesc> availableVehicles = new List<VehicleDesc>
		{
			//For selecting the car reflection texture load, use the method provided in the PlayerDesc class.
			new VehicleDesc() {DevName = "Mini", Name ="Maxi City GT", Class = ClassLimitation.ClassC, ModelFilename = "Vehicles\\Mini\\Mini", ColorIndex = 1,
				Price = 10000, AccelerationLevel = 1, VelocityLevel = 1, GripLevel = 10},
			new VehicleDesc() {DevName = "Camaro", Name ="Harris Sport", Class = ClassLimitation.ClassC, ModelFilename = "Vehicles\\Camaro\\Camaro", ColorIndex = 0,
				Price = 12500, AccelerationLevel = 3, VelocityLevel = 3, GripLevel = 3},
			new VehicleDesc() {DevName = "Civic", Name ="Nikita Turbo", Class = ClassLimitation.ClassC, ModelFilename = "Vehicles\\Civic\\Civic", ColorIndex = 2,
				Price = 15000, AccelerationLevel = 2, VelocityLevel = 3, GripLevel = 5},
			new VehicleDesc() {DevName = "Mustang", Name ="Harris Bravo", Class = ClassLimitation.ClassB, ModelFilename = "Vehicles\\Mustang\\Mustang", ColorIndex = 3,
				Price = 35000, AccelerationLevel = 5, VelocityLevel = 6, GripLevel = 4},
			new VehicleDesc() {DevName = "Executive", Name ="Executive GT", Class = ClassLimitation.ClassB, ModelFilename = "Vehicles\\Executive\\Executive", ColorIndex = 4,
				Price = 40000, AccelerationLevel = 4, VelocityLevel = 6, GripLevel = 9},
			new VehicleDesc() {DevName = "Z4", Name ="Lombardi Aqua", Class = ClassLimitation.ClassB, ModelFilename = "Vehicles\\Z4\\Z4", ColorIndex = 6,
				Price = 50000, AccelerationLevel = 6, VelocityLevel = 7, GripLevel = 5},
			new VehicleDesc() {DevName = "Ford_GT", Name ="Harris 4.0 Turbo", Class = ClassLimitation.ClassA, ModelFilename = "Vehicles\\Ford_GT\\Ford_GT", ColorIndex = 7,
				Price = 80000, AccelerationLevel = 8, VelocityLevel = 9, GripLevel = 4},
			new VehicleDesc() {DevName = "SLR", Name ="Nikita 500 GT", Class = ClassLimitation.ClassA, ModelFilename = "Vehicles\\SLR\\SLR", ColorIndex = 8,
				Price = 90000, AccelerationLevel = 8, VelocityLevel = 7, GripLevel = 6},
			new VehicleDesc() {DevName = "Ferrari", Name ="Lombardi Aero", Class = ClassLimitation.ClassA, ModelFilename = "Vehicles\\Ferrari\\Ferrari", ColorIndex = 9,
				Price = 100000, AccelerationLevel = 7, VelocityLevel = 6, GripLevel = 8},
		};

		private static Color[] AvailableColors = new Color[]
		{
			Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.DarkGray,
			Color.White, Color.Chocolate, Color.Cyan, Color.Orange, Color.Pink, 
			Color.SteelBlue, Color.DarkBlue, Color.DarkGreen, Color.Turquoise, Color.DarkRed
		};

		/// <summary>
		/// Returns a new read-only wrapper over the array on every call; its Count of fifteen
		/// bounds the random color picks below.
		/// </summary>
		public static ReadOnlyCollection<Color> AvailableColorsToSelect
		{
			get 
			{
				return new ReadOnlyCollection<Color>(AvailableColors);
			}
		}

		public AvailableVehicles()
		{

		}

		public static void LoadVehicleIcons(ContentManager content)
		{
			for (int i = 0; i < availableVehicles.Count; i++)
			{
				// Uses DevName, so the Mini entry loads FrontEnd\VehicleIcons\Mini_Icon.
				string filename = "FrontEnd\\VehicleIcons\\" + availableVehicles[i].DevName + "_Icon";
				try
				{
					availableVehicles[i].Icon = content.Load<Texture2D>(filename);
				}
				catch (Exception)
				{
					Log.WriteLine("Error loading the icon for car " + availableVehicles[i].Name);
					Log.WriteLine("Couldn't find texture: " + filename);
					// A missing icon falls back to the shared Default texture. If that load also
					// throws, the exception leaves this method and the later cars get no icon.
					availableVehicles[i].Icon = content.Load<Texture2D>("FrontEnd\\VehicleIcons\\Default");
				}
			}
		}

		/// <summary>
		/// AnyCar wraps the whole catalog. Any other limitation builds a new list of exact Class
		/// matches in catalog order, so ClassA yields the Ford_GT, SLR and Ferrari entries in that
		/// order.
		/// </summary>
		public static ReadOnlyCollection<VehicleDesc> GetListOfVehicles(ClassLimitation limitation)
		{
			if (limitation == ClassLimitation.AnyCar)
			{
				return new ReadOnlyCollection<VehicleDesc>(availableVehicles);
			}
			else
			{
				List<VehicleDesc> filteredList = new List<VehicleDesc>();
				foreach (VehicleDesc v in availableVehicles)
				{
					if (v.Class == limitation)
					{
						filteredList.Add(v);
					}
				}

				return new ReadOnlyCollection<VehicleDesc>(filteredList);
			}
		}

		/// <summary>
		/// Compares display names, not DevName, with exact case-sensitive equality; an unknown name
		/// returns null.
		/// </summary>
		public static VehicleDesc GetVehicleInfo(string vehicleName)
		{
			foreach (VehicleDesc v in availableVehicles)
			{
				if (v.Name == vehicleName)
				{
					return v;
				}
			}

			return null;
		}

		private static Random random = new Random();
		
		public static VehicleDesc PickRandomVehicle(ClassLimitation classLimitation)
		{
			ReadOnlyCollection<VehicleDesc> possibleVehicles = GetListOfVehicles(classLimitation);
			// Next(Count) returns 0 to Count-1, for example 0 to 2 for a single class, so every
			// listed car is equally likely.
			int index = random.Next(possibleVehicles.Count);
			return possibleVehicles[index];
		}

		public static int PickRandomColorIndex()
		{
			return random.Next(AvailableColorsToSelect.Count);
		}

		public static VehicleDesc PickBestVehicle(ClassLimitation classLimitation)
		{
			ReadOnlyCollection<VehicleDesc> possibleVehicles = GetListOfVehicles(classLimitation);
			// Takes the third car of the filtered list, which is the most expensive car of a
			// single class (or the Civic for AnyCar), and writes a random color straight into that
			// shared catalog entry.
			VehicleDesc vehicle = possibleVehicles[2];
			int colIndex = random.Next(AvailableColorsToSelect.Count);
			vehicle.ColorIndex = colIndex;
			return vehicle;
		}

		public static void AssignUniqueColorsForCars(RaceSetupInfo setupInfo)
		{
			List<int> availableColors = new List<int>();
			int i;
			for (i = 0; i < AvailableColors.Length; i++)
			{
				availableColors.Add(i);
			}

			foreach (PlayerDesc playerInfo in setupInfo.PlayerInfos)
			{	
				// Players are handled in array order, so earlier players keep their colors first.
				// Example: a human on 1, then AI cars on 1 and 3, end up with 1, 0 and 3, because
				// the first AI finds 1 gone and takes the lowest free index.
				int colorIndex = playerInfo.Vehicle.ColorIndex;

				bool colorIndexAvailable = 
					availableColors.Exists(delegate(int index){ return index == colorIndex; });

				// Human players always keep their chosen color, even one an earlier player already
				// holds; in that case Remove finds nothing to take out.
				if (!colorIndexAvailable && !playerInfo.IsHumanPlayer)
				{
					colorIndex = availableColors[0];
					playerInfo.Vehicle.ColorIndex = colorIndex;
				}

				availableColors.Remove(colorIndex);

				// Once all fifteen colors are used, the loop stops and the remaining players keep
				// whatever colors they have.
				if (availableColors.Count <= 0)
				{
					break;
				}
			}
		}
	}
}
