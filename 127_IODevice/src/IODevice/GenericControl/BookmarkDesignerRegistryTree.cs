/*
 * Shows, in an outline view, the classification of the device driver assigned to a function slot.
 * A nested factory is exported through MEF as ProcessQueueRegistryTree and creates one instance
 * for each regularity and index it is asked for. Setting DeviceDriver then sends the displays
 * either a one-element list holding the driver's ClearVector or an empty classification value.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    class BookmarkDesignerRegistryTree : AssignerFunction, FileServiceRegistryTree
    {
        /// <summary>
        /// Export a devices classifications
        /// </summary>
        [Export(typeof(ProcessQueueRegistryTree))]
        class ClassificationFunctionFactory : ProcessQueueRegistryTree
        {
            /// <summary>
            /// This is an explicit interface implementation, so it can be called only through a
            /// ProcessQueueRegistryTree reference, as TemplateSiteRegistryTree.CreateFunction does.
            /// </summary>
            FileServiceRegistryTree ProcessQueueRegistryTree.TestStream(AssignerRegularity regularity, int index)
            {
                return new BookmarkDesignerRegistryTree(regularity, index);
            }
        }

        private ContextLayoutRegistryTree device;

    public BookmarkDesignerRegistryTree(AssignerRegularity regularity, int index) :
            base(new FunctionId("DeviceClassification", regularity, index, 0), DisplayAs.OutlineView,
            new ClassificationsValueEventArgs(), InputValidity.Integer, OutputValidity.Text,
            DisplayUnits.None)
        {
        }

        public ContextLayoutRegistryTree DeviceDriver
        {
            get { return device; }
            set
            {
                // Assigning the driver that is already set, null included, sends nothing, so
                // displays see only real changes.
                if (device == value)
                    return;
                device = value;
                // A null driver publishes an empty classification value rather than a list holding
                // null.
                SendToDisplays(null != device
                                   ? new ClassificationsValueEventArgs(new[]
                                                                           {
                                                                               device.ClearVector
                                                                           })
                                   : new ClassificationsValueEventArgs());
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            
        }
    }
}
