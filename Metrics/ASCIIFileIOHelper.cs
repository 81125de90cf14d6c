/*
 * Builds the text format every metrics file uses: one version header line, then one line per
 * record made of a name and ", property: value" pairs ended by CRLF. Records call StartLine, then
 * AddPropertyValue once per field, then FinishLine, in that order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Metrics
{
    public class ASCIIFileIOHelper
    {
        private const int VERSION = 0;
        private const int SUBVERSION = 1;

        public static string WriteFileFirstLine()
        {
            return "Metrics File v" + VERSION + "." + SUBVERSION + "\r\n";
        }

        /// <summary>
        /// Accepts "Metrics File v0.1" with or without a trailing "\r\n". A line ending in a lone
        /// "\n" is compared against the full header and fails. A null line throws.
        /// </summary>
        public static bool IsFirstLineValid(string line)
        {
            string header = ASCIIFileIOHelper.WriteFileFirstLine();

            // A line read without its line break is compared without the header's "\r\n".
            if (line.Length == 0 || line[line.Length - 1] != '\n')
            {
                header = header.TrimEnd('\r', '\n');
            }

            return header == line;
        }

        public static string StartLine(string className)
        {
            return className;
        }

        /// <summary>
        /// Appends with a ", " separator, so "RespotLog" becomes "RespotLog, time: 3". The value
        /// goes in as given, with nothing escaped.
        /// </summary>
        public static string AddPropertyValue(string line, string property, string value)
        {
            line = line + ", " + property + ": " + value;
            return line;
        }

        public static string FinishLine(string line)
        {
            line += "\r\n";
            return line;
        }
    }
}
