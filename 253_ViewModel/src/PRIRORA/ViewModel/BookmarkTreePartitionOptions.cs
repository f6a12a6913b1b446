/*
 * Builds a "KVM Functions" menu tree once, on demand, with one branch each for User 1 to User 3,
 * all at UserPcFeed regularity with the user number as regular. Each user branch holds seven
 * hidden soft keys that route PC1, PC2 or Aux to left or right, or route the external keyboard and
 * mouse to PC1. The property getter takes the lock and builds the tree through ViewConfig if none
 * exists yet. Every later read returns that same node.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel
{
    internal sealed class BookmarkTreePartitionOptions : FileAttributePartitionOptions
    {
        private MenuListNode containerSet = null;
        private readonly object nameCount = new object();

        public BookmarkTreePartitionOptions()
        {
        }

        public MenuListNode KvmFunctionsBranch
        {
            
            get
            {
                lock (nameCount)
                {
                    // KvmFunctionsBranch is created on first call
                    if (this.containerSet == null)
                    {
                        this.ViewConfig();
                    }

                    return this.containerSet;
                }
            }
        }

        private FunctionMenuListNode ToggleClient(AssignerRegularity activeSession, int parentLock, string optionsCache, string managerCollection, string valuesPosition)
        {
            // The function name is built from source and destination, so "UserPc1" and "Left" give
            // "CallUserPc1ToLeft"; the display label also serves as the short description.
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(valuesPosition, "Call" + optionsCache + "To" + managerCollection, activeSession, parentLock, visible: false, shortDescriptions: valuesPosition));
        }

        private MenuListNode ViewAssembly(string activeSession, AssignerRegularity parentLock, int optionsCache)
        {
            MenuListNode targetTime = DisposeAssembly(activeSession);
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "UserPc1", "Left", activeSession + ": PC1 to L"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "UserPc1", "Right", activeSession + ": PC1 to R"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "UserPc2", "Left", activeSession + ": PC2 to L"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "UserPc2", "Right", activeSession + ": PC2 to R"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "AuxInput", "Left", activeSession + ": Aux to L"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "AuxInput", "Right", activeSession + ": Aux to R"));
            targetTime.AddChild(this.ToggleClient(parentLock, optionsCache, "KeyboardAndMouse", "UserPc1", activeSession + ": Ext KB & M to PC1"));
            return targetTime;
        }

        private void ViewConfig()
        {
            containerSet = DisposeAssembly("KVM Functions");
            // Reading KvmFunctionsBranch here re-enters the lock on the same thread, which C#
            // allows, and finds containerSet already set by the line above, so the tree is not
            // rebuilt.
            KvmFunctionsBranch.AddChild(this.ViewAssembly("User 1", AssignerRegularity.UserPcFeed, 1));
            KvmFunctionsBranch.AddChild(this.ViewAssembly("User 2", AssignerRegularity.UserPcFeed, 2));
            KvmFunctionsBranch.AddChild(this.ViewAssembly("User 3", AssignerRegularity.UserPcFeed, 3));
        }
    }
}
