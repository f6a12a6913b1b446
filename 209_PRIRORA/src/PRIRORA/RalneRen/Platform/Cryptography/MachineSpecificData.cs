using System;

namespace PRIRORA.RalneRen.Platform.Cryptography
{
    /// <summary>
    /// The machine-specific data kept in MachineSpecificData.xml: a format version and the GUID
    /// generated once per machine, which goes into the salt of the machine-unique key.
    /// </summary>
    public class MachineSpecificData
    {
        public int Version { get; set; }

        public Guid MachineGuid { get; set; }
    }
}
