// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.Color: a packed RGBA colour.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Holds a colour as four bytes, built from bytes, or from floats clamped to 0–1 and scaled to
    /// 255. Only thirteen of XNA's named colours are defined in this stub.
    /// </summary>
    public struct Color
    {
        byte r, g, b, a;

        public Color(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public Color(Color rgb, byte a) : this(rgb.r, rgb.g, rgb.b, a) { }

        /// <summary>Components from 0 to 1, clamped as XNA does.</summary>
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        static byte ToByte(float value) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255); }

        public byte R { get { return r; } }
        public byte G { get { return g; } }
        public byte B { get { return b; } }
        public byte A { get { return a; } set { a = value; } }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color Pink { get { return new Color(255, 192, 203, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Silver { get { return new Color(192, 192, 192, 255); } }
        public static Color SkyBlue { get { return new Color(135, 206, 235, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }

        public override string ToString() { return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}"; }
    }
}
