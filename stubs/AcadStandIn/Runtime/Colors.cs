// Stand-in for AutoCAD's Autodesk.AutoCAD.Colors: an entity colour by index (ACI) or true colour.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 0xC0, ByBlock = 0xC1, ByColor = 0xC2, ByAci = 0xC3, None = 0xC8 }

    public sealed partial class Color
    {
        private Color(ColorMethod method, short index, byte r, byte g, byte b)
        {
            ColorMethod = method; ColorIndex = index; Red = r; Green = g; Blue = b;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            var rgb = AciToRgb(index);
            return new Color(method, index, rgb.R, rgb.G, rgb.B);
        }

        /// <summary>A true colour; its index is the nearest of the standard colours 1 to 7, or 7.</summary>
        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, NearestAci(red, green, blue), red, green, blue);

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public override string ToString() => ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}" : ColorMethod == ColorMethod.ByLayer ? "BYLAYER" : ColorMethod == ColorMethod.ByBlock ? "BYBLOCK" : ColorIndex.ToString();

        public override bool Equals(object obj) => obj is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.Red == Red && c.Green == Green && c.Blue == Blue;
        public override int GetHashCode() => (int)ColorMethod ^ ColorIndex << 8 ^ Red << 16 ^ Green << 20 ^ Blue << 24;

        private static readonly System.Drawing.Color[] Standard =
        {
            System.Drawing.Color.Black, System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(255, 255, 0), System.Drawing.Color.FromArgb(0, 255, 0),
            System.Drawing.Color.FromArgb(0, 255, 255), System.Drawing.Color.FromArgb(0, 0, 255), System.Drawing.Color.FromArgb(255, 0, 255), System.Drawing.Color.FromArgb(255, 255, 255),
        };

        /// <summary>
        /// Indexes 10 to 255 all come out white in this stub, where AutoCAD gives each index of its
        /// 256-colour palette its own RGB value.
        /// </summary>
        private static System.Drawing.Color AciToRgb(short index) => index >= 1 && index <= 7 ? Standard[index] : index == 8 ? System.Drawing.Color.FromArgb(128, 128, 128) : index == 9 ? System.Drawing.Color.FromArgb(192, 192, 192) : System.Drawing.Color.White;

        private static short NearestAci(byte r, byte g, byte b)
        {
            short best = 7; int bestDist = int.MaxValue;
            for (short i = 1; i <= 7; i++)
            {
                var c = Standard[i];
                int d = (c.R - r) * (c.R - r) + (c.G - g) * (c.G - g) + (c.B - b) * (c.B - b);
                if (d < bestDist) { bestDist = d; best = i; }
            }
            return best;
        }
    }
}
