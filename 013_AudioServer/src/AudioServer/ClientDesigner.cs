/*
 * Builds the control block for a binaural renderer fed by one of three source rack types. It
 * provides LFE gain and mute controls, input and output meters, an in switch and a reset. The
 * master block listens for format changes and maps the format name to a renderer input format. It
 * then applies that format, the meter layouts and LFE control validity to itself and to every
 * slave block. A renderer process is taken from a shared pool and returned under a lock, and the
 * DSP writes here are skipped while none is held.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingEngine.Signals;
using PRIRORA.AudioServer.AudioUtilsLib.RoutingEngine.Signals.SignalTypes;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.Network.Serialization.Dto.TestResults;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Data;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GroupedFunctionLib;
using PRIRORA.MusicFormatLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Client functions for the Binaural Renderer
    /// </summary>
    class ClientDesigner : XmlFileEventArgs, DeploymentContext
    {
        private readonly int nextQuery;
        private readonly int color;
        private readonly XmlFileSet variableDisposed;
        private readonly SymbolProvider colorCollection;
        private readonly DirectoryDesigner childId;
        private readonly DirectoryDesigner containerList;

        public ClientDesigner(AssignerRegularity activeSession, int parentLock, AutoSection optionsCache,
            EffectsRackType managerCollection)
            : base(activeSession, parentLock, optionsCache)
        {
            // Only these three rack types are accepted, because the channel count below is derived
            // from them alone.
            PriroraAssert.Assert(managerCollection == EffectsRackType.BrSource51Effects ||
                                managerCollection == EffectsRackType.BrSource51ecEffects ||
                                managerCollection == EffectsRackType.BrSource71Effects);

            // BrSource51ecEffects gives 8 and BrSource51Effects gives 4. Anything else, which
            // after the assert means BrSource71Effects, gives 12. Inputs and outputs share the
            // same count.
            nextQuery = managerCollection == EffectsRackType.BrSource51ecEffects ? 8 : managerCollection == EffectsRackType.BrSource51Effects ? 4 : 12;
            color = nextQuery;

            AddGroupAwareFunction();

            // The rack type's enum name prefixes every function name, for example
            // "BrSource51Effects.LfeGain".
            var functionBase = Enum.GetName(typeof(EffectsRackType), managerCollection);

            StoreFunction(variableDisposed = new XmlFileSet(functionBase + ".LfeGain", activeSession, parentLock, 0, this));
            StoreFunction(colorCollection = new SymbolProvider(functionBase + ".LfeMute", activeSession, parentLock, 0, this) );
            StoreAssignerFunction( childId = new DirectoryDesigner(functionBase + ".InputMeter", activeSession, parentLock, 0, 0, 12));
            StoreAssignerFunction( containerList = new DirectoryDesigner(functionBase + ".OutputMeter", activeSession, parentLock, 0, 12, 2));

            ReduceToolbar(functionBase + "In", true, PaneStream.XmlFileInvoker.parentLock, StandardLegends.FxInLegends);
            AddResetFunction(functionBase + "Reset");

            // With no format yet, the LFE component check yields false, so the LFE gain and mute
            // controls start invalid.
            UpdateClient(null);

            // Only the master subscribes to format info, because ReplaceNode pushes each result on
            // to the slave blocks itself.
            if (Regularity.IsMasterRegularity())
            {
                CallWhenFormatInfoReady(UpdateOutline);
            }
        }

        private static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("BinRendBlock");

        private BinauralRendererProcess FreeOutline
        {
            // The "as" cast yields null when the base slot is empty or holds another type, and
            // callers treat null as "no renderer allocated".
            get => keywordsInitializedAndparentLock as BinauralRendererProcess;
            set => keywordsInitializedAndparentLock = value;
        }

        public override int NumInputs => nextQuery;
        public override int NumOutputs => color;

        /// <summary>
        /// These are the slave blocks in this block's group that are also binaural renderer blocks.
        /// </summary>
        private IEnumerable<ClientDesigner> ResolveMenu =>
            m_groupingAwareFunction.GetSlaveBlocks().OfType<ClientDesigner>();

        /// <summary>
        /// This is the first master block in the group, or null when there is none.
        /// </summary>
        private ClientDesigner CheckDomain =>
            m_groupingAwareFunction.GetMasterBlocks().OfType<ClientDesigner>().FirstOrDefault();

        private void UpdateOutline()
        {
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += BuildDirectory;
            }

            // The current format is applied immediately, not only on the next change. If
            // FormatInfo is null, ReplaceNode finds no format and does nothing.
            ReplaceNode();
        }

        private void BuildDirectory(FormatChangeType activeSession)
        {
            ReplaceNode();
        }

        private void ReplaceNode()
        {
            // Only the eight listed display names are supported. For example, "5.1.4" selects
            // FiveOneFour and is applied to this block and then to each slave. Any other name is
            // logged as an error, and nothing is changed.
            Format format = FormatInfo?.GetFormat();

            if (format != null)
            {
                BinauralRendererInputFormat? inputFormat = null;

                switch (format.DisplayName)
                {
                    case "4.0":   inputFormat = BinauralRendererInputFormat.ThreeFourZero;  break;
                    case "4.0.4": inputFormat = BinauralRendererInputFormat.ThreeFourFour;  break;

                    case "5.1":   inputFormat = BinauralRendererInputFormat.FiveOneZero;    break;
                    case "5.1.2": inputFormat = BinauralRendererInputFormat.FiveOneTwo;     break;
                    case "5.1.4": inputFormat = BinauralRendererInputFormat.FiveOneFour;    break;

                    case "7.1":   inputFormat = BinauralRendererInputFormat.SevenOneZero;   break;
                    case "7.1.2": inputFormat = BinauralRendererInputFormat.SevenOneTwo;    break;
                    case "7.1.4": inputFormat = BinauralRendererInputFormat.SevenOneFour;   break;
                }

                if (inputFormat != null)
                {
                    NavigateToolbar(inputFormat.Value);
                    TestGroup(format);
                    UpdateClient(format);

                    foreach (var cd in ResolveMenu)
                    {
                        cd.NavigateToolbar(inputFormat.Value);
                        cd.TestGroup(format);
                        cd.UpdateClient(format);
                    }
                }
                else
                {
                    sessionHandle.TraceEvent(TraceEventType.Error, 0,
                        $"Binaural Renderer {Regularity} {Regular} has been given an unsupported format \"{format.DisplayName}\"");
                }
            }
        }

        private Format SortRegistry()
        {
            // A slave reads its master's format and a master reads its own. A slave without a
            // master gets null.
            var cd = Regularity.IsSlaveRegularity() ? CheckDomain : this;

            return cd?.FormatInfo?.GetFormat();
        }

        protected override void HideBookmark()
        {
            lock (lastCaptionAndparentLock)
            {
                // The allocation happens under the shared lock so it cannot interleave with the
                // DSP writes below.
                FreeOutline = AddCommand.BinauralRenderers.Allocate();
            }
        }

        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FreeOutline != null)
                {
                    // The renderer is returned to the pool and the slot is cleared, so later DSP
                    // writes become no-ops.
                    AddCommand.BinauralRenderers.Free(FreeOutline);
                    FreeOutline = null;
                }
            }
        }

        public void ClearDialog()
        {
            // Refreshes only the meter layouts, using the format this block should follow.
            TestGroup(SortRegistry());
        }

        private void TestGroup(Format activeSession)
        {
            // The meters are bound to a slave block: a slave uses itself, and a master uses its
            // first slave. With neither role, nothing is updated.
            var cd = Regularity.IsSlaveRegularity() ? this : Regularity.IsMasterRegularity() ? ResolveMenu.FirstOrDefault() : null;

            if (cd != null)
            {
                var formatComponents = activeSession?.FormatComponents;

                if (formatComponents != null)
                {
                    // The input meter follows the format's components and is left unchanged when
                    // no format is known.
                    childId.ChangeView(cd, formatComponents);
                }

                // The output meter is always laid out as stereo, whatever the input format.
                containerList.ChangeView(cd, StandardFormats.StereoFormat.FormatComponents);
            }
        }

        private void UpdateClient(Format activeSession)
        {
            // The LFE controls are valid only when the format contains an Lfe component. A null
            // format counts as having none.
            bool isMediaStick = activeSession?.FormatComponents.Any(component => component.ComponentType == FormatComponentType.Lfe) ?? false;

            variableDisposed.GenericAssignerFunction.SetValidity(isMediaStick);
            colorCollection.GenericAssignerFunction.SetValidity(isMediaStick);
        }

        private void NavigateToolbar(BinauralRendererInputFormat activeSession)
        {
            lock (lastCaptionAndparentLock)
            {
                if (FreeOutline != null)
                {
                    FreeOutline.InputFormat = activeSession;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                        $"UpdateInputFormat called for \"{Regularity} {Regular}\"." +
                        $"Set DSP value InputFormat={FreeOutline.InputFormat}");
                }
            }
        }

        public void IncreasePackage()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FreeOutline != null)
                {
                    // Mute takes precedence and forces a linear gain of 0. Otherwise the stored dB
                    // value is converted to a linear gain for the DSP.
                    FreeOutline.LfeGain = colorCollection.CurrentBoolValue.BoolValue
                        ? 0.0f : (float)ProcessingBlockUtils.DBToGain(variableDisposed.CurrentRealValue.RealValue);

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                        $"UpdateLfeGain called for \"{Regularity} {Regular}\"." +
                        $"Set DSP value LfeGain={FreeOutline.LfeGain}");
                }
            }
        }
    }
}
