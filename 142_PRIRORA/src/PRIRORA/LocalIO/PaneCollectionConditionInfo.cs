/*
 * Describes device IO laid out as cards of four IOs, each covering two consecutive channels and
 * carrying two components. GetFirstChannel maps an IO's zero-based index to the first channel of
 * its pair within its card, and both the pair labels and the component labels derive from it. The
 * builder numbers IOs from 1 across all cards. OrderWindow renames existing inputs and outputs
 * through the same labeler.
 */
using System;
using System.Linq;

using PRIRORA.ConsoleIO.Controls;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal sealed class PaneCollectionConditionInfo:DeviceIOCollection
    {
        public PaneCollectionConditionInfo(SubHost subHost):base(subHost, IoBuilder.Instance)
        {
        }

        public const Signals
            activeLine = Signals.LightGreen;
        /// <summary>
        /// nextHandler is the IO count per card, reasonSet the channel and component count per IO,
        /// and currentCaption the first channel number.
        /// </summary>
        public const int
            nextHandler = 4,
            reasonSet = nextHandler / 2,
            currentCaption = 1;

        private static readonly ILabelsComponents componentLabeller=new RensaviaComponentLabeller();
        /// <summary>
        /// The literal 2 equals reasonSet and 4 equals nextHandler. If these drift apart, the card
        /// boundaries in GetNames and the wrap in GetFirstChannel no longer line up.
        /// </summary>
        private static readonly MethodListConditionInfo ioLabeler=new PairLabeler() {ComponentsPerIO = 2, IOPerCard = 4};
        
        #region Operations

        /// <summary>
        /// With withPrefix false, labels such as "1/2" repeat on every card.
        /// </summary>
        public void OrderWindow(bool withPrefix)
        {
            ioLabeler.ApplyNames(this, withPrefix);
        }
        private static int GetFirstChannel(int ioIndex)
        {
            // % and * bind left to right, so this is (ioIndex % 4) * 2 + 1. Indices 0 to 3 give 1,
            // 3, 5 and 7, and index 4 starts the next card at 1 again.
            return ioIndex % nextHandler * reasonSet + currentCaption;
        }
        #endregion
        #region DeviceIOBuilder

        private sealed class IoBuilder:DeviceIOBuilder
        {
            private IoBuilder() { }
            public static readonly IoBuilder
                Instance = new IoBuilder();
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                return ioLabeler.
                    GetNames(true).
                    Select((name, index) => CreateIo(ioFamilyProfile, index, name)).
                    Select(io => new DeviceIO(io, CreateComponents(io))).
                    ToArray();
            }
            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                ushort
                    ioNumber = unchecked((ushort) (index + 1));
                return new Io(profile.Slot, ioNumber,
                              profile.IoStyle, name, activeLine,
                              1u);
            }
            private static Component[] CreateComponents(Io io)
            {
                // Undoes the index+1 numbering from CreateIo. For example, io.Index 6 gives
                // ioIndex 5 and firstChannel 5 % 4 * 2 + 1 = 3.
                int
                    ioIndex = io.Index - 1,
                    firstChannel = GetFirstChannel(ioIndex);
                // Builds components numbered 1 and 2, labelled by GetShortLabel on firstChannel
                // and on firstChannel + 1, for example 3 and 4.
                return Enumerable.Range(0, reasonSet).
                    Select(componentIndex =>
                           new
                               {
                                   componentNumber = unchecked((ushort) (componentIndex + 1)),
                                   name = componentLabeller.GetShortLabel(firstChannel + componentIndex)
                               }).
                    Select(component => new Component(io, component.componentNumber, component.name, activeLine, 1u)).
                    ToArray();
            }
        }
        
        #endregion

        #region ComponentLabeler

        private sealed class PairLabeler : MethodListConditionInfo
        {
            public PairLabeler() { }
            protected override string GetLabel(int ioIndex)
            {
                int firstChannel = GetFirstChannel(ioIndex);
                // For ioIndex 2, firstChannel is 5, so the label is "5/6".
                return string.Format("{0}/{1}", firstChannel, firstChannel + 1);
            }
        }

        #endregion
    }
}
