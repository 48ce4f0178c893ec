using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.UI
{
    /// <summary>
    /// Reading of the attribute values the controls of this assembly share: colours written as
    /// "0xRRGGBB" (or "0xAARRGGBB") or "r,g,b", and image paths relative to the application
    /// folder.
    /// </summary>
    internal static class UIAttributes
    {
        public static Color ToColor(string value)
        {
            if (value.StartsWith("0x"))
            {
                string hex = value.Substring(2);
                int argb = int.Parse(hex, NumberStyles.HexNumber);
                return hex.Length > 6 ? Color.FromArgb(argb) : Color.FromArgb(255, Color.FromArgb(argb));
            }
            string[] rgb = value.Split(',');
            return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
        }

        public static Color GetColor(XmlNode node, string name, Color defaultColor)
        {
            string value = CXML.GetAttributeData(node, name);
            return value == "" ? defaultColor : ToColor(value);
        }

        public static int GetInt(XmlNode node, string name, int defaultValue)
        {
            string value = CXML.GetAttributeData(node, name);
            return value == "" ? defaultValue : int.Parse(value);
        }

        public static bool GetBool(XmlNode node, string name, bool defaultValue)
        {
            string value = CXML.GetAttributeData(node, name);
            return value == "" ? defaultValue : bool.Parse(value);
        }

        public static string GetString(XmlNode node, string name, string defaultValue)
        {
            string value = CXML.GetAttributeData(node, name);
            return value == "" ? defaultValue : value;
        }

        /// <summary>
        /// "w,h" as a Size.
        /// </summary>
        public static Size GetSize(XmlNode node, string name, Size defaultSize)
        {
            string value = CXML.GetAttributeData(node, name);
            if (value == "")
            {
                return defaultSize;
            }
            string[] parts = value.Split(',');
            return new Size(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        /// <summary>
        /// The application folder beside the core assembly, as AppSetting names it.
        /// </summary>
        public static string AppPath
        {
            get { return Path.GetDirectoryName(typeof(CXML).Assembly.Location) + AppSetting.AppFolder; }
        }

        /// <summary>
        /// An image attribute is a path under the application folder, e.g. "Images/ok.png".
        /// </summary>
        public static string GetImagePath(XmlNode node, string name)
        {
            string value = CXML.GetAttributeData(node, name);
            return value == "" ? string.Empty : AppPath + value;
        }
    }
}
