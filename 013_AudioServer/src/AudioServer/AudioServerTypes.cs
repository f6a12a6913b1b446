/*
 * Defines two function types for the audio server: a real-valued left/right pan parameter and an
 * abstract base for enum-valued parameters. DeploymentToken only passes fixed settings to
 * ProcessInfo: pan legends, a default of 0.0, a range of -1.0 to 1.0 and a percent left/right
 * display. SymbolSet builds an assigner, a storage component and a grouping component and hands
 * all three to the base through SetFunctions.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer;
using PRIRORA.Utils;
using PRIRORA.Options;

using System.ComponentModel;

namespace AudioServer
{
    class DeploymentToken : ProcessInfo
    {
        public DeploymentToken(string name, AssignerRegularity regularity, int id, int index, ConnectionScope scope)
            : base(name, regularity, id, index, StandardLegends.PanLeftRightLegends,
                   scope, DefaultValue, -1.0, 1.0,
                   DisplayAs.PercentLeftAndRightAsPC, PanParameter.LeftRight, PanParameter.Width)
        { }
        /// <summary>
        /// Default of 0.0 is the centre of the -1.0 to 1.0 range passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);
    }

    abstract class SymbolSet<TEnum> : EnumGenericFunction<TEnum> where TEnum : struct
    {
        protected SymbolSet(string name, AssignerRegularity regularity, int id, int index, string[] legends, TEnum defaultValue, bool readOnly, IEnumerable<TEnum> validValues = null)
                        : base(new EnumValueEventArgs<TEnum>(defaultValue), validValues)
        {
            EnumGenericAssignerFunction<TEnum> assignerFunction = new EnumGenericAssignerFunction<TEnum>(name, regularity, id, index, legends, this, DisplayAs.OffsetEnumSymbolBarAsPC);

            GenericGrouping masterSlaveControl;
            // Non-slave regularities get no grouping, while slave regularities are linked to their
            // master.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
                masterSlaveControl = new PRIRORA.GenericFunctionLib.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping(this);
            else
                masterSlaveControl = new LinkToMasterSlaveGenericGrouping(this);

            GenericStorage storageControl;
            // Read-only sets are not saved; writable sets are stored in the showfile as Keyswitch
            // items.
            if (!readOnly)
                storageControl = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Keyswitch);
            else
                storageControl = new NoGenericStorage(this);

            SetFunctions(assignerFunction, storageControl, masterSlaveControl);
            // Applied to the assigner once all three components are set, so read-only sets also
            // refuse input.
            if (readOnly) {
                assignerFunction.SetInputValidity(InputValidity.ReadOnly, true);
            }
        }
    }
}
