/*
 * Keeps one PaneService per path in a static dictionary, creating it and calling its
 * ResolveCommand the first time that path is requested. ConnectStream uses the executable name
 * plus ".ini" as the path. The static ResolveCommand starts one background task per cached
 * instance to call AddDrive and logs any exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
	public static class ActivatorInfo
	{
		static readonly Dictionary<string, PaneService> pnis = new Dictionary<string, PaneService>();
		
        public static PaneService ConnectStream() {
            return FormatAction(PRIRORA.UtilsLib.ProcessUtil.ExecutableName+".ini");
		}
		
        public static PaneService FormatAction(string path) {
            PaneService ifm;
            // A repeated path returns the cached instance without calling ResolveCommand again;
            // keys use the default ordinal comparer, so paths differing only in case get separate
            // instances.
            if( pnis.TryGetValue(path, out ifm) ) { return ifm; }
            ifm = new PaneService(path);
            ifm.ResolveCommand();
            pnis.Add(path, ifm);
            return ifm;
		}
		
		public static void ResolveCommand() {
			foreach(var ifm in pnis.Values) {
				var ifmLocal = ifm;
				Task.Run( () => {
                    try {
                        ThreadManager.AddAndSetDebugName("SaveIniFiles");
                        ifmLocal.AddDrive();
                    } catch (Exception e) {
                        Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", e);
                        // The exception is rethrown only when this process-wide flag is set;
                        // otherwise it is just logged.
                        if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) { throw; }
                    } finally {
                        ThreadManager.ClearDebugName();                        
                    }
				});
			}
		}
	}
}
