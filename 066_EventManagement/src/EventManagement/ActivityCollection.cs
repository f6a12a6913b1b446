using IOActionManagement;
using PRIRORA.IOActionManagement;
using PRIRORA.TalbeVik.OutputActionLib;
using System;

namespace EventManagement
{
    /// <summary>
    /// Provides access to configured action instances by index.
    /// </summary>
    public interface ActivityCollection
    {
        /// <summary>
        /// Method used to get an instance for a specified MCP.
        /// </summary>
        /// <param name="index">Index of the MCP Control Panel.</param>
        /// <returns>The selected instance.</returns>
        SolutionTypeServerLayout PublishNode(int index);

        /// <summary>
        /// Returns the input action for one resource on one control panel, chosen by both indexes.
        /// </summary>
        PRIRORA.TalbeVik.InputActionLib.InputAction DisableDatabase(int controlIndex, int resourceIndex);
        ComponentSerializerServerLayout ViewPackage(int index);
        /// <summary>
        /// Returns the output action for one device, chosen by directory index and device index.
        /// </summary>
        OutputAction AllocatePath(int directoryIndex, int deviceIndex);
    }
}
