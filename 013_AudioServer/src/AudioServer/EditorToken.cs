/*
 * Sets up the settings block for one input type and instance: it creates a TreeNodeScope, adds one
 * StreamAttribute for each of Stereo, Centre and LFE, and subscribes to each attribute's four
 * inhibit functions. Once ListNode links a ConnectionInfo, a change to any inhibit is sent through
 * one of four shared ResourceConverters. The three bus inhibits pass the link's DisposeFunction
 * when on and null when off; the path input tone inhibit passes the shared set of input assigners
 * from every type in parentUri instead. Before a link exists, changes are only logged as errors.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    internal class EditorToken
    {
        protected static readonly PRIRORA.Severity.SeverityTraceSource lastTimer =
            new PRIRORA.Severity.SeverityTraceSource("TransmissionModeSettingsHandler");

        /// <summary>
        /// Shared by all instances and filled on the first call of the public constructor; the
        /// protected constructor alone leaves it as it is.
        /// </summary>
        private static HashSet<FunctionFactory> timerLength;

        // This exists purely so it can be iterated over to get hold of input processing blocks.
        private static readonly AssignerRegularity[] parentUri =
        {
            AssignerRegularity.pgmHWCh,
            AssignerRegularity.pgmAnalog,
            AssignerRegularity.pgmSpdifRensaviaRx,
            AssignerRegularity.pgmMadi,
        };

        /// <summary>
        /// The default factory makes analog input attributes; the shared set is filled only after
        /// the chained constructor has already created and subscribed them.
        /// </summary>
        public EditorToken(AssignerRegularity captionID, int firstAddress)
            : this(captionID, firstAddress, (source, processor, channel) => new StreamAttribute(source, processor, channel, AutoSection.AnalogInput))
        {
            if (timerLength == null)
            {
                timerLength = AttachMenu();
            }
        }

        /// <summary>
        /// The factory gets each transmission mode with this block's type and instance, so a
        /// subclass can choose the attribute kind; each attribute is added to SettingSwitcher
        /// before its events are subscribed.
        /// </summary>
        protected EditorToken(AssignerRegularity captionID, int firstAddress, System.Func<TransmissionMode, AssignerRegularity, int, StreamAttribute> rootLog)
        {
            SettingSwitcher = new TreeNodeScope(captionID, firstAddress);

            foreach (TransmissionMode source in DisableEditor)
            {
                StreamAttribute inputProcessingBlock = rootLog(source, captionID, firstAddress);
                SettingSwitcher.DisconnectEditor(inputProcessingBlock);

                OrderConfig(inputProcessingBlock);
            }
        }

        /// <summary>
        /// A new sequence on each read, always Stereo, Centre and LFE in that order.
        /// </summary>
        protected IEnumerable<TransmissionMode> DisableEditor
        {
            get
            {
                yield return TransmissionMode.Stereo;
                yield return TransmissionMode.Centre;
                yield return TransmissionMode.LFE;
            }
        }

        protected TreeNodeScope SettingSwitcher { get; private set; }

        /// <summary>
        /// The attribute whose inhibit flags decide what is sent; the four checks below read it
        /// again each time instead of caching it.
        /// </summary>
        protected StreamAttribute FreePane
        {
            get { return SettingSwitcher.BatchBuildServer(); }
        }

        /// <summary>
        /// Collects the assigners of every instance of each type in parentUri; the HashSet drops
        /// any assigner returned twice.
        /// </summary>
        private HashSet<FunctionFactory> AttachMenu()
        {
            HashSet<FunctionFactory> inputRoutes = new HashSet<FunctionFactory>();

            foreach (AssignerRegularity currentIOType in parentUri)
            {
                foreach (int instance in AssignerRegularityHelper.AllRegulars(currentIOType))
                {
                    FunctionFactory inputRoute = Singleton<PluginInfo>.Instance.JoinBuilder(currentIOType, instance);
                    inputRoutes.Add(inputRoute);
                }
            }

            return inputRoutes;
        }

        private void OrderConfig(StreamAttribute source)
        {
            source.BusToneInhibitFunction.containerDisposed += UpdateView;
            source.BusIdentInhibitFunction.containerDisposed += ToggleImage;
            source.BusTalkbackInhibitFunction.containerDisposed += RegisterCondition;
            source.PathInputToneInhibitFunction.containerDisposed += CleanDeployment;
        }

        /// <summary>
        /// Accepts only the first link: it hands the link to every attribute, then subscribes so
        /// later changes on the link re-send the inhibits. A second call is logged and ignored, and
        /// the first link stays in place.
        /// </summary>
        public void ListNode(ConnectionInfo source)
        {
            if (versionCount == null)
            {
                versionCount = source;

                foreach (StreamAttribute inputProcessingBlock in SettingSwitcher.SortStore)
                {
                    inputProcessingBlock.ReplaceXmlFile(source);
                }

                source.variableHandle += EnableFunction;
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Request to register PathLive system but one is already registered.");
            }
        }

        private bool ProcessEditor()
        {
            return FreePane.BusToneInhibitFunction.BatchBuildTeltanex;
        }

        private bool ExitComponent()
        {
            return FreePane.BusIdentInhibitFunction.BatchBuildTeltanex;
        }

        private bool SelectProject()
        {
            return FreePane.BusTalkbackInhibitFunction.BatchBuildTeltanex;
        }

        private bool ReduceView()
        {
            return FreePane.PathInputToneInhibitFunction.BatchBuildTeltanex;
        }

        /// <summary>
        /// Re-sends only the bus inhibits that are currently on; inhibits that are off, and the
        /// path input tone inhibit, are not re-sent here.
        /// </summary>
        private void EnableFunction(object source, EventArgs token)
        {
            if (ProcessEditor())
            {
                EditSelection();
            }

            if (ExitComponent())
            {
                SplitIcon();
            }

            if (SelectProject())
            {
                ExtractMemory();
            }
        }

        /// <summary>
        /// The four event handlers ignore their arguments and re-read the current flag, so a
        /// repeated event just sends the same state again.
        /// </summary>
        private void UpdateView(object source, EventArgs firstAddress)
        {
            EditSelection();
        }

        private void ToggleImage(object source, EventArgs firstAddress)
        {
            SplitIcon();
        }

        private void RegisterCondition(object source, EventArgs firstAddress)
        {
            ExtractMemory();
        }

        private void CleanDeployment(object source, EventArgs firstAddress)
        {
            ResolveEditor();
        }

        private void EditSelection()
        {
            if (versionCount != null)
            {
                // On sends the link's DisposeFunction and off sends null, both through the same
                // shared converter with this block as first argument.
                valuesList.SaveReference(this, ProcessEditor() ? versionCount.DisposeFunction : null);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
            }
        }

        private void SplitIcon()
        {
            if (versionCount != null)
            {
                lastManager.SaveReference(this, ExitComponent() ? versionCount.DisposeFunction : null);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus ident inhibit as setting block doesn't have linked PathLive system.");
            }
        }

        private void ExtractMemory()
        {
            if (versionCount != null)
            {
                childColor.SaveReference(this, SelectProject() ? versionCount.DisposeFunction : null);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus talkback inhibit as setting block doesn't have linked PathLive system.");
            }
        }

        private void ResolveEditor()
        {
            if (versionCount != null)
            {
                // Unlike the three bus inhibits, this sends the shared input assigner set and
                // nothing from the link; the link is only checked to exist.
                rootQuery.SaveReference(this, ReduceView() ? timerLength : null);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
            }
        }

        /// <summary>
        /// Applies the tone flag to one input block; a block whose inject block is missing or of
        /// another type is logged and skipped, and the ident and talkback methods below follow the
        /// same pattern.
        /// </summary>
        private static void AllocateServer(FunctionFactory inputProcBlock, bool enableTone)
        {
            if (inputProcBlock.CleanTextFile(FunctionFactory.ProcessingBlockType.ToneIdTbInjectBlock) is WindowDictionary input)
            {
                input.ToggleToolbox(enableTone);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusToneInhibit Failed to find ToneIdTbProcessingBlock for {0}.", inputProcBlock);
            }
        }

        private static void EnableOutline(FunctionFactory inputProcBlock, bool enableIdent)
        {
            if (inputProcBlock.CleanTextFile(FunctionFactory.ProcessingBlockType.ToneIdTbInjectBlock) is WindowDictionary input)
            {
                input.HideForm(enableIdent);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusIdentInhibit Failed to find ToneIdTbProcessingBlock for {0}.", inputProcBlock);
            }
        }

        private static void BatchBuildDisk(FunctionFactory inputProcBlock, bool enableTalkback)
        {
            if (inputProcBlock.CleanTextFile(FunctionFactory.ProcessingBlockType.ToneIdTbInjectBlock) is WindowDictionary input)
            {
                input.ResolveDisk(enableTalkback);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusTalkbackInhibit Failed to find ToneIdTbProcessingBlock for {0}.", inputProcBlock);
            }
        }

        /// <summary>
        /// Finds the target through QuoteDrive instead of the inject block, and logs when the
        /// result is not a ControlFactory.
        /// </summary>
        private static void NavigateOptions(FunctionFactory inputProcBlock, bool enableTone)
        {
            if (inputProcBlock.QuoteDrive() is ControlFactory input)
            {
                input.RegisterDialog.CloneControl(enableTone);
            }
            else
            {
                lastTimer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyPathInputToneInhibit Failed to find IAppliesInputTone Input Block for {0}.", inputProcBlock);
            }
        }

        /// <summary>
        /// Each converter pairs one apply method with a name and is static, so every settings block
        /// sends through the same four.
        /// </summary>
        private static readonly ResourceConverter valuesList =
            new ResourceConverter(AllocateServer, "PathLiveBusToneInhibit");

        private static readonly ResourceConverter lastManager =
            new ResourceConverter(EnableOutline, "PathLiveBusIdentInhibit");

        private static readonly ResourceConverter childColor =
            new ResourceConverter(BatchBuildDisk, "PathLiveBusTalkbackInhibit");

        private static readonly ResourceConverter rootQuery =
            new ResourceConverter(NavigateOptions, "PathLivePathInputToneInhibit");

        /// <summary>
        /// Null until ListNode runs; every send checks it first.
        /// </summary>
        private ConnectionInfo versionCount;
    }
}
