/*
 * Builds a GroupEventArgsServerLayout for a tree node. Subclasses produce the base result in
 * EnablePane, and LoadPage then applies the read-only and LED-colour attributes.
 * ActionQueueServerLayout is exported to MEF under the FileTokenServerLayout contract.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.IODevice
{
    [Export(typeof(FileTokenServerLayout))]
    public abstract class ActionQueueServerLayout : FileTokenServerLayout
    {
        protected ActionQueueServerLayout()
        {
        }
    }

    public abstract class FileTokenServerLayout
    {
        protected abstract GroupEventArgsServerLayout EnablePane(ConnectionTreeServerLayout node, object[] attributes);

        // this class does not have state

        internal GroupEventArgsServerLayout LoadPage(ConnectionTreeServerLayout node, object[] attributes)
        {
            // EnablePane runs first so that the attribute settings override what it built; a null
            // attributes array makes OfType throw.
            var args = EnablePane(node, attributes);
            return ApplyAttributes(args, attributes);
        }

        // Apply per-node custom-attributes
        static GroupEventArgsServerLayout ApplyAttributes(GroupEventArgsServerLayout args, object[] attributes)
        {
            // Only the first ReadOnlyAttribute counts, and only when IsReadOnly is true.
            var editable = attributes.OfType<ReadOnlyAttribute>().FirstOrDefault();
            if (editable != null && editable.IsReadOnly)
            {
                args.CleanMethod(editable, true);
            }

            // now deal with any remaining custom-attributes
            var ledColour = attributes.OfType<DatabaseConverterServerLayout>().FirstOrDefault();
            // Only the first DatabaseConverterServerLayout applies; any others are ignored.
            if (ledColour != null)
            {
                args.Colour = ledColour.LedColour;
            }

            return args;
        }
    }
}
