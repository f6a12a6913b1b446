/*
 * Maps every analogue input parameter id to the factory type that builds it. Name and Label share
 * the string factory. Mute, PhantomPower, Pad and Attention share the switch factory. Mic and line
 * gain each have a plain gain entry, a compensation point, a compensating trim and a reset entry.
 * The two reset entries use the same fully qualified reset factory. LevelClipFlag uses the signal
 * overload flag factory, while the uncompensated and compensated clip flags are latching flags.
 * Mode, ResetLabel, OwnerName and LocalOwnership use factories nested in their own parameter
 * types.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueInputParameterFactoryLookup
        : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Static and shared by all instances. Several ids point to the same factory type, so the
        /// id, not the factory, tells the parameters apart.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            {
                AnalogueInputParameterId.Name,
                typeof(StringParameterFactory)
            },
            {
                AnalogueInputParameterId.Label,
                typeof(StringParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetLabel,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.Level,
                typeof(MeterSlotParameterFactory)
            },
            {
                AnalogueInputParameterId.LevelClipFlag,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                AnalogueInputParameterId.Mute,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.Mode,
                typeof(AnalogueInputModeDeviceParameter.ParameterFactory)
            },
            {
                AnalogueInputParameterId.MicGain,
                typeof(GainParameterFactory)
            },
            {
                AnalogueInputParameterId.LineGain,
                typeof(GainParameterFactory)
            },
            {
                AnalogueInputParameterId.PhantomPower,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.Pad,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.PadAmount,
                typeof(IntParameterFactory)
            },
            {
                AnalogueInputParameterId.Attention,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.OwnerName,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.LocalOwnership,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.MicGainCompensationPoint,
                typeof(CompensatedGainParameterFactory)
            },
            {
                AnalogueInputParameterId.MicGainCompensatingTrim,
                typeof(CompensatingTrimGainParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetMicGainCompensation,
                typeof(PRIRORA.SB_32_24.Driver.Construction.ResetGainCompensationDeviceParameterFactory)
            },
            {
                AnalogueInputParameterId.LineGainCompensationPoint,
                typeof(CompensatedGainParameterFactory)
            },
            {
                AnalogueInputParameterId.LineGainCompensatingTrim,
                typeof(CompensatingTrimGainParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetLineGainCompensation,
                typeof(PRIRORA.SB_32_24.Driver.Construction.ResetGainCompensationDeviceParameterFactory)
            },
            {
                AnalogueInputParameterId.UncompensatedSignalClipFlag,
                typeof(LatchingFlagDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.CompensatedSignalClipFlag,
                typeof(LatchingFlagDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Returns the shared table itself, so any change to it reaches every lookup.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
