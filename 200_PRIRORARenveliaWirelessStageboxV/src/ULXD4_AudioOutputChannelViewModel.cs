/*
 * Holds one output channel's default name and editable name. Both are created once in the
 * constructor and added as children. The channel list assigns ChannelNumber after construction,
 * starting at 1.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [ScopeNamePrefix("Output.")]
    public class ULXD4_AudioOutputChannelViewModel : ContainerViewModel, IOutputChannelVm
    {
        public ULXD4_AudioOutputChannelViewModel()
        {
            AddChildren(                
                DefaultName = new LabelDisplayViewModel(),                
                Name = new ValueDisplayStringViewModel());
        }

        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "RenveliaWirelessStagebox.AudioOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "RenveliaWirelessStagebox.AudioOutput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        /// <summary>
        /// Output channels offer no reset-name control, so this always returns null.
        /// </summary>
        public LedSwitchAssignerControlViewModel ResetName { get { return null; } }
    }
}
