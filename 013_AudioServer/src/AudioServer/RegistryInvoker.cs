/*
 * Holds the channel display names for two inputs, A and B, plus which of them is selected; each is
 * fed by an assigner control whose DisplayChanged event updates the matching state. Each list has
 * its own lock, and IncreasePlugin returns a copy of the selected list under that lock. Every
 * accepted change ends by invoking the callback passed to the constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
    internal class RegistryInvoker
    {
        private static readonly SeverityTraceSource currentKeywords = new SeverityTraceSource("InputRouteNamesObserver", SourceLevels.Information);

        private ChannelSource rootKeywords;

        /// <summary>
        /// Change callback. It may be null, in which case changes are stored without any notice.
        /// </summary>
        private readonly System.Action nextKeywords;

        /// <summary>
        /// Names for source A, guarded by userMode. The list below holds source B and is guarded by
        /// mcifKeywords.
        /// </summary>
        private readonly List<DomainDisplayNames> firstRegularity = new List<DomainDisplayNames>();
        private readonly object userMode = new object();

        private readonly List<DomainDisplayNames> prevKeywords = new List<DomainDisplayNames>();
        private readonly object mcifKeywords = new object();

        /// <summary>
        /// Gets or sets the current Channel Source for the route names
        /// </summary>
        public ChannelSource ChannelSource
        {
            get => rootKeywords;
            set => rootKeywords = value;
        }

        /// <summary>
        /// Registers one control for each named function: the A/B select and the two route name
        /// lists.
        /// </summary>
        public RegistryInvoker(System.Action fullScreenFormat, AssignerRegularity assignerRegularity, int assignerK)
        {
            nextKeywords = fullScreenFormat;
            ClosePartition("SourceABSelect", assignerRegularity, assignerK, ClearView);
            ClosePartition("Input A Route Channel Names", assignerRegularity, assignerK, ClearStore);
            ClosePartition("Input B Route Channel Names", assignerRegularity, assignerK, CloneView);
        }

        private void DeleteStub()
        {
            nextKeywords?.Invoke();
        }

        /// <summary>
        /// Asserts the name is not empty, creates an automatic event control and attaches the
        /// handler before assigning the control by name.
        /// </summary>
        private static void ClosePartition(string titles, AssignerRegularity currentKeywords, int firstRegularity, EventHandler<ValueEventArgs> userMode)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(titles));
            AutoEventAssignerControl autoEventAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl.DisplayChanged += userMode;
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl, titles, currentKeywords, firstRegularity, 0, AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Returns a new list, so callers can keep it without holding a lock. The result is null
        /// when ChannelSource is neither A nor B, and ChannelSource itself is read outside both
        /// locks.
        /// </summary>
        public List<DomainDisplayNames> IncreasePlugin()
        {
            List<DomainDisplayNames> list = null;
            switch (ChannelSource)
            {
                case ChannelSource.A:
                    lock (userMode)
                    {
                        list = new List<DomainDisplayNames>(firstRegularity);
                        break;
                    }
                case ChannelSource.B:
                    lock (mcifKeywords)
                    {
                        list = new List<DomainDisplayNames>(prevKeywords);
                        break;
                    }
            }
            return list;
        }

        /// <summary>
        /// Ignores values of other types and repeats of the current source, so the callback fires
        /// only on a real change.
        /// </summary>
        private void ClearView(object currentKeywords, ValueEventArgs firstRegularity)
        {
            if (firstRegularity is EnumValueEventArgs<ChannelSource> enumValueEventArgs && ChannelSource != enumValueEventArgs.EnumValue)
            {
                ChannelSource = enumValueEventArgs.EnumValue;
                DeleteStub();
            }
        }

        private void ClearStore(object currentKeywords, ValueEventArgs firstRegularity)
        {
            AllocateImage(firstRegularity, this.firstRegularity, userMode);
        }

        private void CloneView(object currentKeywords, ValueEventArgs firstRegularity)
        {
            AllocateImage(firstRegularity, prevKeywords, mcifKeywords);
        }

        /// <summary>
        /// Replaces the list contents under its lock, and a null DomainNames leaves the list empty.
        /// A value of the wrong type is logged and changes nothing, with no callback. The callback
        /// runs only after the lock is released.
        /// </summary>
        private void AllocateImage(ValueEventArgs firstRegularity, List<DomainDisplayNames> currentKeywords, object timerMap)
        {
            DomainNamesValueEventArgs domainNamesValueEventArgs;
            if ((domainNamesValueEventArgs = (firstRegularity as DomainNamesValueEventArgs)) == null)
            {
                RegistryInvoker.currentKeywords.TraceEvent(TraceEventType.Error, 0, string.Format("CopyDomainNamesAndNotify received ValueEventArgs of type {0}, expected: DomainNamesValueEventArgs.", firstRegularity.GetType()));
                return;
            }
            lock (timerMap)
            {
                currentKeywords.Clear();
                if (domainNamesValueEventArgs.DomainNames != null)
                {
                    currentKeywords.AddRange(domainNamesValueEventArgs.DomainNames);
                }
            }
            DeleteStub();
        }
    }
}
