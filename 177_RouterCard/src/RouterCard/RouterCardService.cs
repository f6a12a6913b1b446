/*
 * Defines two builders, one for analogue I/O and one for MIDI I/O, on the same base converter.
 * Each gives the base its signal type, 1 for NavigateConfigAndAddCommand, uint.MaxValue for
 * nodeCacheAndsyncObjectLength, and a number per I/O style from ShowReferenceAndAddCommand.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;

namespace RouterCard
{
    internal sealed class RouterCardAnalogueIOBuilder : AspectStackDriveConverter
    {
        public RouterCardAnalogueIOBuilder(IEnvironment environment)
            : base(environment)
        {
        }

        public override Signals ChangeMenuItemAndAddCommand
        {
            get { return Signals.Analogue; }
        }
        public override ushort NavigateConfigAndAddCommand
        {
            get { return 1; }
        }
        public override uint nodeCacheAndsyncObjectLength { get { return uint.MaxValue; } }

        protected override int ShowReferenceAndAddCommand(
            PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Mono maps to 6 and Stereo to 5. Unknown throws InvalidOperationException, and any
            // value outside the named ones throws ArgumentOutOfRangeException, so callers must
            // pass a known style.
            switch (ioStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Unknown:
                    throw new InvalidOperationException();
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Mono:
                    return 6;
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Stereo:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    internal sealed class RouterCardMidiIOBuilder : AspectStackDriveConverter
    {
        public RouterCardMidiIOBuilder(IEnvironment environment)
            : base(environment)
        {
        }

        protected override int ShowReferenceAndAddCommand(
            PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            // The MIDI builder returns 1 for every style, Unknown included, so unlike the analogue
            // builder it never throws here.
            return 1;
        }

        public override Signals ChangeMenuItemAndAddCommand
        {
            get { return Signals.Midi; }
        }
        public override ushort NavigateConfigAndAddCommand
        {
            get { return 1; }
        }

        public override uint nodeCacheAndsyncObjectLength { get { return uint.MaxValue; } }
    }
}
