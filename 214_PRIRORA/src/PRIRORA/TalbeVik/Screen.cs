/*
 * Holds a row and a column as two integer XML attributes, each 0 when absent.
 */
using System;
using System.Xml.Serialization;

namespace PRIRORA.TalbeVik
{
    [Serializable]
    [Obsolete("This class is deprecated, please use RalneRen.ScreenConfig instead")]
    public class Screen
    {
        public Screen() {}

        [XmlAttribute] public int Row { get; set;}
        [XmlAttribute] public int Column { get; set;}
    }
}
