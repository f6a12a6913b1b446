using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl;

namespace AudioServer
{
    /// <summary>
    /// Builds the parameter controllers of an input source control section (ProcessDesigner) and names
    /// their functions; the program exports one, which ProcessDesigner.ConfigList imports.
    /// </summary>
    public interface IBuildsInputSourceControlSectionParameterControllers
    {
        HashSet<string> FunctionNameStems { get; }

        string CompensatedGainFunctionName { get; }

        string NetIoMicGainFunctionName { get; }

        string NetIoMicGainCompPointFunctionName { get; }

        string NetIoPadFunctionName { get; }

        string NetIoPadAmountFunctionName { get; }

        string NetIoAutoPadFunctionName { get; }

        ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions);
    }
}
