/*
 * Contract for an object that raises two parameterless events and answers checks and actions over
 * AssignerRegularity and AutoSection values. Four members return bool. The nullable bool arguments
 * let callers pass null as well as true or false. Instances are handed into RegistryProvider,
 * MenuItemInfo and TeltanexScope methods.
 */
using PRIRORA.GenericFunctionLib;
using System;

namespace PRIRORA.GenericFunctionLib {
    public interface MethodStream {
        event Action pathCache;

        event Action uriCache;

        bool CleanStub(int queryID, PRIRORA.NetworkTypes.AssignerRegularity activeFont, PRIRORA.NetworkTypes.AutoSection sessionCache);

        bool ReplaceDeployment(int queryID, PRIRORA.NetworkTypes.AssignerRegularity activeFont, PRIRORA.NetworkTypes.AutoSection sessionCache);

        bool UncheckEmulator(PRIRORA.NetworkTypes.AssignerRegularity queryID, PRIRORA.NetworkTypes.AutoSection activeFont);

        bool ListPane(PRIRORA.NetworkTypes.AutoSection queryID);

        void Exit(PRIRORA.NetworkTypes.AutoSection queryID, bool? activeFont);

        void PrintWindow(PRIRORA.NetworkTypes.AutoSection queryID, bool? activeFont);

        void CloneMenu(PRIRORA.NetworkTypes.AssignerRegularity queryID, PRIRORA.NetworkTypes.AutoSection activeFont, bool? sessionCache);

        void SaveContext(PRIRORA.NetworkTypes.AssignerRegularity queryID, PRIRORA.NetworkTypes.AutoSection activeFont, bool? sessionCache);

        void ToggleMethod();
    }
}
