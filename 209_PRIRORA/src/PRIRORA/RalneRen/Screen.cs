/*
 * Holds a row and column pair that XmlSerializer writes as attributes; marked obsolete in favour
 * of ScreenConfig.
 */
using System;
using System.Xml.Serialization;

namespace PRIRORA.RalneRen {
    [System.Obsolete("This class is deprecated, please use RalneRen.ScreenConfig instead")]
    [Serializable()]
    public class Screen {
        [XmlAttribute()]
        public int Row { get; set; }
        [XmlAttribute()]
        public int Column { get; set; }
    }
}
