/*
 * Describes one car for menus, races and saved garages; XML serialization skips the loaded Model
 * and Icon. Clone is a shallow copy, so the copy shares the same Model and Icon objects.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace MiniRaceSetupInfo
{
	public class VehicleDesc
	{
		public string DevName { get; set; }
		public string Name { get; set; }
		public string ModelFilename { get; set; }
		[XmlIgnore]
		public Model Model { get; set; }
		public ClassLimitation Class { get; set; }
		public int Price { get; set; }
		public int AccelerationLevel { get; set; }
		public int VelocityLevel { get; set; }
		public int GripLevel { get; set; }
		[XmlIgnore]
		public Texture2D Icon { get; set; }
		public int ColorIndex { get; set; }

		public VehicleDesc Clone()
		{
			return (VehicleDesc)this.MemberwiseClone();
		}
	}
}
