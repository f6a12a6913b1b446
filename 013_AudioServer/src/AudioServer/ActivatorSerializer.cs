/*
 * Holds a nameable input or output with a default label built from its one-based index, and a
 * display label that can carry an added suffix. A StoreOptions function edits the name, snapshot
 * storage keeps it per section, and master/slave grouping links it. StoreOptions shows the display
 * label whenever the stored name still has default status.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ActivatorSerializer : GenericFunction
    {
        /// <summary>
        /// Shared value with Default status and an empty name. StoreOptions returns it to mean that
        /// no user name is set.
        /// </summary>
        public static readonly NameValueEventArgs handlerHeaderAndreasonCount =
            new NameValueEventArgs(NameEditStatus.Default,
                string.Empty);

        private static readonly string[] inputLegends = {"Name", "Input Name"};
        private static readonly string[] outputLegends = {"Name", "Output Name"};
        private readonly string defaultName;
        private string displayName;

        public ActivatorSerializer(string name, AssignerRegularity regularity,
            int regular, int index,
            AutoSection section, bool isInput)
            : base(handlerHeaderAndreasonCount)
        {
            // The index is zero-based, so an input at index 0 gets "Input 1".
            defaultName = (isInput ? "Input " : "Output ") + (index + 1);
            SetFunctions(
                new StoreOptions(name, regularity, regular,
                    index, isInput ? inputLegends : outputLegends, this),
                new SnapshotStorageGenericStorage(this, section),
                new LinkToMasterSlaveGenericGrouping(this));
            // Sets the first display label to the plain default after the functions are attached.
            UnregisterPackage(string.Empty);
        }

        public string RemoveToolbox
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    RefreshAssignerFunction();
                }
            }
        }

        public void UnregisterPackage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                RemoveToolbox = defaultName;
                return;
            }

            // For example, "Output 2" with name "Vox" becomes "Output 2 - Vox".
            RemoveToolbox = defaultName + " - " + name;
        }

        protected override void UpdateHardware()
        {
        }
    }
}
