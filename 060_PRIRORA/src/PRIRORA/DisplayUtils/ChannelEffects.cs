/*
 * Holds a channel's mode together with a sequence of effects, each a tuple of rack type, status
 * and an integer, through plain properties with no validation.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;


namespace PRIRORA.DisplayUtils
{
    public class ChannelEffects
    {
        private ChannelModes channelMode;
        /// <summary>
        /// The sequence is stored as assigned, and it stays null until it is set.
        /// </summary>
        private IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> effects;

        public ChannelModes ChannelMode
        {
            get => channelMode;
            set => channelMode = value;
        }

        public IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> Effects
        {
            get => effects;
            set => effects = value;
        }
    }
}
