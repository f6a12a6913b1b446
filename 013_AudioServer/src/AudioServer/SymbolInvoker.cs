/*
 * Exposes a boolean function, initially false, whose assigner offers the single option "Loop" and
 * whose hardware update reloads the given stream.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class SymbolInvoker : BoolGenericFunction {
        private readonly MenuItemStream rootUserData;

        public SymbolInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuItemStream activeNames) : base(BoolValueEventArgs.False, false) {
            rootUserData = activeNames;
            // rootUserData must be assigned first because its AutoSection is read here; the static
            // nextUri is initialized before any constructor runs.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this), new SnapshotStorageGenericStorage(this, rootUserData.AutoSection, null), new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] nextUri = new[] {"Loop"};

        protected override void UpdateHardware() {
            rootUserData.LoadDomain();
        }
    }
}
