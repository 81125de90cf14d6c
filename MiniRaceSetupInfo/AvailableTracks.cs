/*
 * Describes the fixed set of race tracks and which car classes may race on each in season mode.
 * TrackDesc carries a track's display name, its XML file path, the folder name used to find its
 * preview image, and three class flags. AvailableTracks keeps one static list of these, built when
 * the type loads, with every Icon still null. LoadTrackIcons must run on the render thread before
 * any screen shows the icons. It fills Icon in place on those shared objects, which the Tracks
 * property exposes without copying.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Shared.Utils;
using System.Collections.ObjectModel;

namespace MiniRaceSetupInfo
{
	//----------------------------------------------------------
	//				     TrackDesc class
	//----------------------------------------------------------
	public class TrackDesc
	{
		public string Name { get; internal set; }
		public Texture2D Icon { get; internal set; }
		public string TrackFilename { get; internal set; }
		internal string DebugName { get; set; } //Needed for loading the track image

		public bool AvailableForClassA { get; internal set; }
		public bool AvailableForClassB { get; internal set; }
		public bool AvailableForClassC { get; internal set; }

		/// <summary>
		/// Maps a class limitation to the matching flag. AnyCar and any value not listed both give
		/// true, so an unrestricted season accepts every track; for example, ClassB on the Desktop
		/// Laberynth entry returns false.
		/// </summary>
		public bool SuitableForClassLimitationInSeasonMode(ClassLimitation limitation)
		{
			bool result = false;
			switch (limitation)
			{
				case ClassLimitation.ClassC:
					result = AvailableForClassC;
					break;
				case ClassLimitation.ClassB:
					result = AvailableForClassB;
					break;
				case ClassLimitation.ClassA:
					result = AvailableForClassA;
					break;
				case ClassLimitation.AnyCar:
					result = true;
					break;
				default:
					result = true;
					break;
			}

			return result;
		}
	}

	//----------------------------------------------------------
    //				   AvailableTracks class
	//----------------------------------------------------------
    public class AvailableTracks
    {
        /// <summary>
        /// Each read builds a new read-only wrapper over the same list, so callers cannot add or
        /// remove tracks but do see Icon values set later on the shared TrackDesc objects.
        /// </summary>
        public static ReadOnlyCollection<TrackDesc> Tracks { 
            get { return new ReadOnlyCollection<TrackDesc>(tracks); } 
        }

        /// <summary>
        /// Callers see the tracks in this order. With the flags below, class A can race on six
        /// tracks, class B on five and class C on five.
        /// </summary>
        static List<TrackDesc> tracks = new List<TrackDesc>()
        {
            new TrackDesc() {Name = "Kids Playground", Icon = null, TrackFilename = "Content\\Tracks\\KidsRoom\\KidsRoom.xml", 
                DebugName = "KidsRoom", 
                AvailableForClassA = false, AvailableForClassB = true, AvailableForClassC = true},

			new TrackDesc() {Name = "American Billiard", Icon = null, TrackFilename = "Content\\Tracks\\PoolTable\\PoolTable.xml", 
                DebugName = "PoolTable", 
                AvailableForClassA = false, AvailableForClassB = true, AvailableForClassC = true},

            new TrackDesc() {Name = "Desktop Laberynth", Icon = null, TrackFilename = "Content\\Tracks\\TeenBedroom2\\TeenBedroom2.xml", 
                DebugName = "TeenBedroom2", 
                AvailableForClassA = true, AvailableForClassB = false, AvailableForClassC = true},

			new TrackDesc() {Name = "Cooking Madness", Icon = null, TrackFilename = "Content\\Tracks\\Kitchen2\\Kitchen2.xml", 
                DebugName = "Kitchen2", 
                AvailableForClassA = true, AvailableForClassB = false, AvailableForClassC = true},

			new TrackDesc() {Name = "Messing with Toys", Icon = null, TrackFilename = "Content\\Tracks\\KidsRoom2\\KidsRoom2.xml", 
                DebugName = "KidsRoom2", 
                AvailableForClassA = true, AvailableForClassB = true, AvailableForClassC = false},

			new TrackDesc() {Name = "Hitting the Pool", Icon = null, TrackFilename = "Content\\Tracks\\PoolTable2\\PoolTable2.xml", 
                DebugName = "PoolTable2", 
                AvailableForClassA = true, AvailableForClassB = false, AvailableForClassC = true},

			new TrackDesc() {Name = "Mess Room", Icon = null, TrackFilename = "Content\\Tracks\\TeenBedroom\\TeenBedroom.xml", 
                DebugName = "TeenBedroom", 
                AvailableForClassA = true, AvailableForClassB = true, AvailableForClassC = false},

			new TrackDesc() {Name = "Kitchen Hell", Icon = null, TrackFilename = "Content\\Tracks\\Kitchen\\Kitchen.xml", 
                DebugName = "Kitchen", 
                AvailableForClassA = true, AvailableForClassB = true, AvailableForClassC = false},
        };

		/// <summary>
		/// Call this only when you have ensured that everything is running on the render thread.
		/// I.e. this method can't be called when you are loading and you don't know which thread you are
		/// </summary>
		/// <param name="content"></param>
		public static void LoadTrackIcons(ContentManager content)
		{
			// The first track's icon serves as the loaded marker: while it is set, the whole loop
			// is skipped, and while it is null, every icon is requested again.
			if (tracks[0].Icon == null)
			{
				for (int i = 0; i < tracks.Count; i++)
				{
					// The path is relative to the content manager root, so KidsRoom gives
					// Tracks\KidsRoom\TrackImage, unlike TrackFilename, which begins with Content.
					string filename = "Tracks\\" + tracks[i].DebugName + "\\TrackImage";
					try
					{
						tracks[i].Icon = content.Load<Texture2D>(filename);
					}
					catch (Exception e)
					{
						// A failed load is logged and leaves that track without an icon, and the
						// loop goes on with the next track.
						Log.WriteLine("Error trying to load image " + filename);
						Log.WriteLine(e.ToString());
						Log.WriteLine("Using default (null) image instead");

						tracks[i].Icon = null; //So that a default image is used
					}
				}
			}
		}
    }
}
