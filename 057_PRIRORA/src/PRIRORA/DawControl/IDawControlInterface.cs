using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    /// <summary>Connects a DAW's control interface with an application.</summary>
    public interface IDawControlInterface
    {
        /// <summary>
        /// Both are settable, so callers must allow them to be replaced after construction.
        /// </summary>
        DawProtocolHandler DawProtocolHandler { get; set; }
        DawControlProtocolConnectionManager DawControlProtocolConnectionManager { get; set; }
    }
}
