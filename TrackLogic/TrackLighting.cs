/*
 * Serializable lighting settings for a track: an ambient color plus two directional lights, each
 * with an enable flag, a color and a direction, saved and loaded through GenericIO.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Shared.Utils;

namespace TrackLogic
{
    [SerializableAttribute]
    public class TrackLighting
    {
        public Color AmbientLight { get; set; }

        public bool Light1Enabled { get; set; }
        public Color Light1Color { get; set; }
        public Vector3 Light1Direction { get; set; }

        public bool Light2Enabled { get; set; }
        public Color Light2Color { get; set; }
        public Vector3 Light2Direction { get; set; }

        public TrackLighting()
        {
            // The defaults are a dim grey ambient, one white light enabled and a second white
            // light disabled. Directions are stored as given and are not normalized.
            AmbientLight = new Color(0.2f, 0.2f, 0.2f);

            Light1Enabled = true;
            Light1Color = new Color(1.0f, 1.0f, 1.0f);
            Light1Direction = new Vector3(1, 2, 1);

            Light2Enabled = false;
            Light2Color = new Color(1.0f, 1.0f, 1.0f);
            Light2Direction = new Vector3(-1, -1, -1);
        }

        public bool Save(string filename)
        {
            return Save(this, filename);
        }

        public static TrackLighting Load(string filename)
        {
            TrackLighting lighting = GenericIO<TrackLighting>.Load(filename);
            // A null result from GenericIO yields default lighting, so Load never returns null.
            if (lighting == null) lighting = new TrackLighting();
            return lighting;
        }

        public static bool Save(TrackLighting lighting, string filename)
        {
            return GenericIO<TrackLighting>.Save(lighting, filename);
        }
    }
}
