/*
 * Converts text entered for an ActivatorSerializer into a stored name value, and converts the
 * stored value back into text to show. An empty entry stores the shared default value. That value
 * is later shown as the owner's current display label instead of a fixed string.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class StoreOptions : GenericAssignerFunction
    {
        private readonly ActivatorSerializer owner;

        public StoreOptions(string name, AssignerRegularity regularity,
            int regular,
            int index, string[] legends, ActivatorSerializer owner) :
            base(name, regularity, regular, index,
                DisplayAs.DisplayAsString,
                legends, owner, DisplayUnits.DisplayUnitsUnknown)
        {
            this.owner = owner;
        }

        // Check name value
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            if (linkedRawInputVal is TextValueEventArgs textVal)
            {
                ignoreAction = false;
                // Non-empty text is marked User, so ConvertToOutput shows it as typed instead of
                // the owner's label.
                return string.IsNullOrEmpty(textVal.TxtValue)
                    ? ActivatorSerializer.handlerHeaderAndreasonCount
                    : new
                        NameValueEventArgs(
                            NameEditStatus.User, textVal.TxtValue);
            }

            // Any non-text input is flagged as ignored.
            ignoreAction = true;
            return ActivatorSerializer.handlerHeaderAndreasonCount;
        }

        // Get Name
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal,
            ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            if (currentDisplayVal is NameValueEventArgs nameValue)
            {
                // Default status reads the owner's label at call time, for example "Input 1 - Vox"
                // after UnregisterPackage("Vox"). A User name is shown as stored.
                return nameValue.LongNameEditStatus == NameEditStatus.Default
                    ? new TextValueEventArgs(owner.RemoveToolbox)
                    : new TextValueEventArgs(nameValue.LongName);
            }

            // Values of any other type display as empty text.
            return new TextValueEventArgs(string.Empty);
        }
    }
}
