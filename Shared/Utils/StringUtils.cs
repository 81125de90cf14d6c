using System.Globalization;
using System.Text;

namespace Shared.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Reads a whole string as a decimal integer; returns false, with value 0, when it is not
        /// one.
        /// </summary>
        public static bool AtoI(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Appends the decimal digits one char at a time, so no string is allocated; the HUD reuses
        /// its builder every frame.
        /// </summary>
        public static void AppendInt(ref StringBuilder sb, int value)
        {
            long v = value;
            if (v < 0)
            {
                sb.Append('-');
                v = -v;
            }

            long divisor = 1;
            while (divisor * 10 <= v)
            {
                divisor *= 10;
            }
            for (; divisor > 0; divisor /= 10)
            {
                sb.Append((char)('0' + (v / divisor) % 10));
            }
        }
    }
}
