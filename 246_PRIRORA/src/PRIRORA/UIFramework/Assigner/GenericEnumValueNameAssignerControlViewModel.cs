using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A value-name control for a function of any enum type: the names come from its enum prepare,
    /// the value from its enum displays, and a chosen name is sent as a value of the prepared type.
    /// </summary>
    public class GenericEnumValueNameAssignerControlViewModel : EnumValueNameAssignerControlViewModel
    {
        private Type enumValueEventArgsType;

        public GenericEnumValueNameAssignerControlViewModel()
        {
        }

        /// <summary>
        /// Sends the named value; dropped when the name is not one of the valid names or no enum
        /// prepare has come.
        /// </summary>
        public override void RequestSetValue(string stringValueName)
        {
            if (EventAssignerControl == null || enumValueEventArgsType == null || !ValidValueNames.Contains(stringValueName))
                return;
            EventAssignerControl.Send(EnumValueEventArgs.BuildEnumValueEventArgs(enumValueEventArgsType, stringValueName));
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            if (prepareEventArgs is EnumPrepareEventArgs enumPrepare)
            {
                enumValueEventArgsType = enumPrepare.EnumValueEventArgsType;
                ValidValueNames = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(enumPrepare.ValidEnumEntryNames));
            }
            else
            {
                enumValueEventArgsType = null;
                ValidValueNames = null;
                ValueName = string.Empty;
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is EnumValueEventArgs enumValue)
                ValueName = enumValue.EnumValueName;
        }
    }
}
