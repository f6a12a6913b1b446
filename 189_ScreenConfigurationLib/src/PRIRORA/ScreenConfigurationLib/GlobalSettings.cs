/*
 * Holds application-wide options. AppNames and Arch serialize as XML attributes and the two flags
 * as child elements, and Show writes each value to the console after the given prefix.
 */
using System;
using System.Xml.Serialization;

namespace PRIRORA.ScreenConfigurationLib
{
    public class GlobalSettings
    {
        public GlobalSettings()
        {
        }

        [XmlAttribute]
        public string AppNames { get; set; }

        [XmlAttribute]
        public UtilsLib.Architecture Arch { get; set; }

        public bool FullScreen { get; set; }
        public bool SkipForceNativeResolution { get; set; }

        public void Show(string preamble)
        {
            System.Console.WriteLine("{0}AppNames \"{1}\"", preamble, AppNames);
            System.Console.WriteLine("{0}Arch {1}", preamble, Arch);
            System.Console.WriteLine("{0}Full Screen {1}", preamble, FullScreen);
            System.Console.WriteLine("{0}Skip forcing native resolution {1}", preamble, SkipForceNativeResolution);
        }
    }
}
