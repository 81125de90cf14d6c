// Stands in for XNA 4.0's Microsoft.Xna.Framework.Color: 8 bits per channel, R, G, B, A.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color
    {
        private byte r;
        private byte g;
        private byte b;
        private byte a;

        /// <summary>Channels from 0 to 255, clamped; alpha 255.</summary>
        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int alpha)
        {
            this.r = ClampToByte(r);
            this.g = ClampToByte(g);
            this.b = ClampToByte(b);
            this.a = ClampToByte(alpha);
        }

        /// <summary>Channels from 0 to 1, clamped; alpha 1.</summary>
        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float alpha)
        {
            this.r = FloatToByte(r);
            this.g = FloatToByte(g);
            this.b = FloatToByte(b);
            this.a = FloatToByte(alpha);
        }

        public Color(Vector3 vector)
            : this(vector.X, vector.Y, vector.Z, 1f)
        {
        }

        public Color(Vector4 vector)
            : this(vector.X, vector.Y, vector.Z, vector.W)
        {
        }

        // XmlSerializer reads and writes a Color through R, G, B and A (TrackLighting keeps colours in XML).
        public byte R
        {
            get { return r; }
            set { r = value; }
        }

        public byte G
        {
            get { return g; }
            set { g = value; }
        }

        public byte B
        {
            get { return b; }
            set { b = value; }
        }

        public byte A
        {
            get { return a; }
            set { a = value; }
        }

        public static Color Aqua
        {
            get { return new Color(0, 255, 255, 255); }
        }

        public static Color Black
        {
            get { return new Color(0, 0, 0, 255); }
        }

        public static Color Blue
        {
            get { return new Color(0, 0, 255, 255); }
        }

        public static Color Brown
        {
            get { return new Color(165, 42, 42, 255); }
        }

        public static Color Chocolate
        {
            get { return new Color(210, 105, 30, 255); }
        }

        public static Color Cyan
        {
            get { return new Color(0, 255, 255, 255); }
        }

        public static Color DarkBlue
        {
            get { return new Color(0, 0, 139, 255); }
        }

        public static Color DarkGray
        {
            get { return new Color(169, 169, 169, 255); }
        }

        public static Color DarkGreen
        {
            get { return new Color(0, 100, 0, 255); }
        }

        public static Color DarkOliveGreen
        {
            get { return new Color(85, 107, 47, 255); }
        }

        public static Color DarkOrange
        {
            get { return new Color(255, 140, 0, 255); }
        }

        public static Color DarkRed
        {
            get { return new Color(139, 0, 0, 255); }
        }

        public static Color Gray
        {
            get { return new Color(128, 128, 128, 255); }
        }

        public static Color Green
        {
            get { return new Color(0, 128, 0, 255); }
        }

        public static Color GreenYellow
        {
            get { return new Color(173, 255, 47, 255); }
        }

        public static Color LightBlue
        {
            get { return new Color(173, 216, 230, 255); }
        }

        public static Color LightGray
        {
            get { return new Color(211, 211, 211, 255); }
        }

        public static Color LightGreen
        {
            get { return new Color(144, 238, 144, 255); }
        }

        public static Color LightPink
        {
            get { return new Color(255, 182, 193, 255); }
        }

        public static Color LightSalmon
        {
            get { return new Color(255, 160, 122, 255); }
        }

        public static Color Orange
        {
            get { return new Color(255, 165, 0, 255); }
        }

        public static Color Pink
        {
            get { return new Color(255, 192, 203, 255); }
        }

        public static Color PowderBlue
        {
            get { return new Color(176, 224, 230, 255); }
        }

        public static Color Purple
        {
            get { return new Color(128, 0, 128, 255); }
        }

        public static Color Red
        {
            get { return new Color(255, 0, 0, 255); }
        }

        public static Color SteelBlue
        {
            get { return new Color(70, 130, 180, 255); }
        }

        public static Color Turquoise
        {
            get { return new Color(64, 224, 208, 255); }
        }

        public static Color Violet
        {
            get { return new Color(238, 130, 238, 255); }
        }

        public static Color White
        {
            get { return new Color(255, 255, 255, 255); }
        }

        public static Color Yellow
        {
            get { return new Color(255, 255, 0, 255); }
        }
        /// <summary>The channels from 0 to 1.</summary>
        public Vector3 ToVector3()
        {
            return new Vector3(r / 255f, g / 255f, b / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        /// <summary>Each channel, alpha included, interpolated linearly.</summary>
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            // Amount is not clamped here: values outside 0 to 1 extrapolate, and only the
            // resulting channels are clamped, whereas XNA clamps amount to 0..1 first. For
            // example, amount 2 from Black to Gray gives 0 + (128/255) * 2, about 1.004, which
            // clamps to 255, so White here but Gray in XNA.
            return new Color(value1.ToVector4() + (value2.ToVector4() - value1.ToVector4()) * amount);
        }

        /// <summary>Every channel, alpha included, scaled and clamped.</summary>
        public static Color operator *(Color value, float scale)
        {
            return new Color(value.r * scale / 255f, value.g * scale / 255f, value.b * scale / 255f, value.a * scale / 255f);
        }

        private static byte ClampToByte(int value)
        {
            return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
        }

        private static byte FloatToByte(float value)
        {
            return ClampToByte((int)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f));
        }
    }
}
