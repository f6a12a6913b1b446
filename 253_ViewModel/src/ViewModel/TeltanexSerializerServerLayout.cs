/*
 * Base for the soft-key menu builders. It supplies a shared "None" node and a factory for
 * label-only branch nodes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    /// <summary>
    /// Base class for builders of soft key menus.
    /// </summary>
    internal abstract class TeltanexSerializerServerLayout
    {
        /// <summary>
        /// A single shared instance with an Undefined regularity and an empty command.
        /// </summary>
        public static readonly SoftKeyFunctionMenuNode nextPropStore =
            new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem("None", string.Empty,
                AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Undefined, false, ""));

        protected TeltanexSerializerServerLayout()
        {}

        /// <summary>
        /// The parameter hides the static field, so the label is the argument passed in. The item
        /// has no command, so the node only groups children.
        /// </summary>
        public static SoftKeyFunctionMenuNode FormatDialog(string nextPropStore)
        {
            var menuItem = new SoftKeyFunctionMenuItem(nextPropStore, "", AssignerRegularity.Undefined, 0, 0,
                AssignerFunctionLocation.Undefined, false, "");
            return new SoftKeyFunctionMenuNode(menuItem);
        }
    }
}
