/*
 * Declares a boolean generic function, starting false, exposed as an "Auto Accept Slot" switch
 * built from the constructor's integer, console storage and no grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkAuthentication;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	class SymbolInfo : BoolGenericFunction
	{
		public SymbolInfo(int queryHeader)
			: base(wrapperID, false)
		{
		    SetFunctions(new SwitchGenericAssignerFunction("Auto Accept Slot", AssignerRegularity.Infrequent, queryHeader, 0, childSession, this),
                new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
		}

	    private static readonly BoolValueEventArgs wrapperID = new BoolValueEventArgs(false);

	    /// <summary>
	    /// Short and long labels handed to the switch assigner.
	    /// </summary>
	    private static readonly string[] childSession = { "ASlt", "Auto Accept Slot" };

        /// <summary>
        /// Left empty, so a value change updates no hardware.
        /// </summary>
        protected override void UpdateHardware() {}
	}
}
