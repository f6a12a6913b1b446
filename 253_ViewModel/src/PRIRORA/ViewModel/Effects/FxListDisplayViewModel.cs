/*
 * Builds the list of effects available for each channel mode, from the device's report of
 * available rack blocks. HandleDisplay walks every ChannelModes value and asks
 * EffectsRackAvailableEffects for the effects that fit that mode's leg count and format. It then
 * publishes the whole list through FxListDisplayList, which raises FxListDisplayListChanged and
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.EffectsRack;
using PRIRORA.UIFramework.Assigner;

// ReSharper disable once CheckNamespace
namespace PRIRORA.ViewModel.Effects
{
    public class FxListDisplayViewModel : AssignerControlViewModel
    {
        private List<ChannelEffects> m_fxChannelEffectsList;

        public FxListDisplayViewModel()
        {
            this.m_fxChannelEffectsList = null;
        }

        public List<ChannelEffects> FxListDisplayList
        {
            get
            {
                return this.m_fxChannelEffectsList;
            }

            set
            {
                // List<T> does not override Equals, so this compares references: assigning the
                // same instance does nothing, but any new list counts as a change even with
                // identical contents.
                if (object.Equals(value, this.m_fxChannelEffectsList))
                {
                    return;
                }

                this.m_fxChannelEffectsList = value;

                // The custom event is raised before PropertyChanged.
                this.OnFxListDisplayListChanged();
                this.OnPropertyChanged("FxListDisplayList");
            }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            var availableEffectsArgs = e as AvailableEffectsRackBlocksValueEventArgs;
            if (availableEffectsArgs != null)
            {
                var fxChannelEffectsList = new List<ChannelEffects>();

                // One entry is added for each value of the ChannelModes enum, in the order
                // Enum.GetValues returns them, so the list always covers every mode.
                foreach (ChannelModes channelMode in Enum.GetValues(typeof(ChannelModes)))
                {
                    if (channelMode == ChannelModes.None)
                    {
                        // The None mode is kept in the list, but with null Effects; consumers must
                        // allow for that.
                        fxChannelEffectsList.Add(new ChannelEffects { ChannelMode = channelMode, Effects = null });
                    }
                    else 
                    {
                        // The second and third arguments are the mode's leg count and whether the
                        // mode has a format id.
                        var effects = EffectsRackAvailableEffects.GetEffects(availableEffectsArgs, ChannelModesUtilities.GetNumLegs(channelMode), ChannelModesUtilities.GetFormatId(channelMode) != null);
                        fxChannelEffectsList.Add(new ChannelEffects { ChannelMode = channelMode, Effects = effects });
                    }
                }

                this.FxListDisplayList = fxChannelEffectsList;
            }
        }

        public event EventHandler FxListDisplayListChanged;

        protected virtual void OnFxListDisplayListChanged()
        {
            EventHandler handler = this.FxListDisplayListChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
