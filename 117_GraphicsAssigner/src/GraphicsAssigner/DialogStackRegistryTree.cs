/*
 * An immutable pairing of an AssignerRegularity with a StubDictionaryRegistryTree, both fixed at
 * construction and exposed through read-only properties.
 */
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class DialogStackRegistryTree
    {
        private AssignerRegularity regularityOut;
        private StubDictionaryRegistryTree function;

        /// <summary>
        /// Both arguments are stored as given with no null check, so either property can return
        /// null.
        /// </summary>
        public DialogStackRegistryTree(AssignerRegularity urlList, StubDictionaryRegistryTree cancelInitialized)
        {
            RegularityOut = urlList;
            Function = cancelInitialized;
        }

        public AssignerRegularity RegularityOut
        {
            get => regularityOut;
            private set => regularityOut = value;
        }

        public StubDictionaryRegistryTree Function
        {
            get => function;
            private set => function = value;
        }
    }
}
