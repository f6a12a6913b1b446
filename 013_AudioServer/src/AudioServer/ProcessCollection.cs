/*
 * Adds a record return input to the tone and cue trim block. When the config resolver reports
 * CleanComponent, AddPackage gives RecordReturn, and through DeleteDomain and OpenMenuItem that
 * changes which input is solo-matched and route-queried. The block declares 2 outputs and keeps at
 * least 3 inputs. Through QueueLoader it exposes the solo feed and the record return route, and
 * FormatPath passes each new feed on to the resolver.
 */
using XmlFileHelper = AudioServer.InputProcessingBlock;
using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using static PRIRORA.AudioServer.Common.AudioUtils.Panner;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;



namespace AudioServer
{
    internal class ProcessCollection : ContextTree, QueueLoader, StreamOptions
    {

        #region Constructor

        public ProcessCollection(
            AssignerRegularity regularity,
            int index,
            AutoSection autoSection,
            bool hasPreTrimSolo,
            bool hasInputPolarity = true,
            bool hasTone = false,
            bool hasCue = false,
            bool useTrimAliases = false,
            LedColourType ledColour = LedColourType.Yellow
            )
            : base(regularity, index, autoSection, hasPreTrimSolo,
                  hasInputPolarity, hasTone, hasCue, useTrimAliases, ledColour)
        {
            // The resolver gets this block, and it is used by AddPackage and FormatPath.
            configResolver = new ConfigResolver(this);
        }

        /// <summary>
        /// Inputs on Bus Trim  
        /// </summary>
        public override int NumInputs
        {
            // Base gives 5, so the result is 5; the Max keeps it at 3 or more if the base count is
            // lower.
            get { return Math.Max(base.NumInputs, 3); }
        }
        public override int NumOutputs
        {
            get { return 2; }
        }


        public override XmlFileHelper.Input AddPackage
        {
            get
            {
                // Record return takes the place of Tone, Cue and MainA whenever CleanComponent is
                // true.
                return configResolver.CleanComponent ? XmlFileHelper.Input.RecordReturn : base.AddPackage;
            }
        }
        SoloBusToFeed QueueLoader.LoadTeltanex
        {
            get { return lineToken; }
        }
        #endregion
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                BuildAssistant = LineCollection.PublishActivity(this);
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ExitEmulator != null)
                {
                    LineCollection.InsertMethod(ExitEmulator);

                    BuildAssistant = null;
                }
            }
        }

        void QueueLoader.BatchBuildVector()
        {
            // Cancels pre-trim solo and then raises namesCache; this relies on captionEnabled
            // being created, which happens only when hasPreTrimSolo is set.
            captionEnabled.PublishConnection(false);
            CheckProject();
        }
        int? QueueLoader.DisposeReference()
        {
            int? route = null;

            lock (cancelList)
            {
                if (ExitEmulator != null)
                {
                    // Always queries the RecordReturn input, whatever input is currently selected;
                    // null when no LineCollection is attached.
                    route = ExitEmulator.GetInputRoute(XmlFileHelper.GetDspInputNumber(XmlFileHelper.Input.RecordReturn));
                }
            }

            return route;
        }
        private readonly ConfigResolver configResolver;

        public override void FormatPath(SoloBusToFeed soloBusToFeed)
        {
            base.FormatPath(soloBusToFeed);
            // Base first, so lineToken is updated before the resolver runs.
            configResolver.AllocateBuilder();
        }

        ProcessingBlock StreamOptions.EnableDockingPane => HostProcessingBlock;
    }
}
