/*
 * Base class for input/output group builders. It provides shared port-count constants and two
 * helpers that add every name in a sequence to a control group or a function group. Every function
 * added through the helper is placed at the audio-server location.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal abstract class IOGroupBuilder : GroupBuilder
    {
        protected const AssignerFunctionLocation RemoteFunctionLocation = AssignerFunctionLocation.AudioServer;
        protected const int NumPortsPerMadiCard = 4;
        protected const int NumPortsPerBlacklightCard = 8;
        protected const int IOPerBulkIOPort = 64;

        protected static void AddControlsToGroup(ControlGroup controlGroup, IEnumerable<string> controlNames)
        {
            foreach(var controlName in controlNames)
                controlGroup.AddControl(controlName);
        }

        /// <summary>
        /// Names are added in enumeration order with no duplicate filtering, and an empty sequence
        /// adds nothing.
        /// </summary>
        protected static void AddFunctionsToGroup(FunctionGroup functionGroup, IEnumerable<string> functionNames)
        {
            foreach(var functionName in functionNames)
                functionGroup.AddFunction(functionName, location: RemoteFunctionLocation);
        }
    }
}
