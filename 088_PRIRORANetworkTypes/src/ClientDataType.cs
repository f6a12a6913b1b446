/*
 * Kinds of data synchronised between host and client, with explicit values 0 to 2 and Description
 * as display text.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Host/Client data synchronization type
    /// </summary>
    public enum ClientDataType
    {
        [Description("I/O Database")] IoDatabase = 0,
        [Description("Tempest Engine")] TempestEngine = 1,
        [Description("Surface Config")] Surface = 2
    }
}
