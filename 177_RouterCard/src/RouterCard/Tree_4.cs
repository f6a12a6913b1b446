/*
 * Builds device IO entries for serial or parallel IO styles and moves GPIO states between boolean
 * parameters and GPIO collections. A DeviceSiteRegistryTree subclass supplies four things: a
 * signal kind, a count, a limit and a mapping from IO style to number. BuildDeviceIO feeds these
 * into a BookmarkLayoutRegistryTree. When the profile's slot lives on another host, the resulting
 * entries get converted components. BuilderLayoutRegistryTree turns parameter changes into
 * outgoing GPIO collections, and DiskScopeRegistryTree writes received GPIO states back into the
 * parameters. PathDictionaryRegistryTree exposes only its router card; its interface members
 * throw.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.GpiIO;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib;
using PRIRORA.Madi;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace RouterCard
{
    internal abstract class DeviceSiteRegistryTree : MenuCollectionRegistryTree
    {
        /// <summary>
        /// Holds the services source used to find the local NetManager. Dispose sets it to null, so
        /// BuildDeviceIO works only before disposal.
        /// </summary>
        private ResourceFactoryRegistryTree currentLineAndcancelInitialized;

        #region Abstract members

        public abstract Signals ResolveDockingPaneAndTestStream { get; }

        public abstract ushort CheckMenuItemAndTestStream { get; }

        public abstract uint queryHeaderAndcancelInitialized { get; }

        protected abstract int OpenDialogAndTestStream(RoutingAssignerArgs.IoStyle urlList);

        #endregion

        protected DeviceSiteRegistryTree(ResourceFactoryRegistryTree urlList)
        {
            currentLineAndcancelInitialized = urlList;
        }

        /// <summary>
        /// The style number from OpenDialogAndTestStream is narrowed to ushort. For example,
        /// QueueTypeRegistryTree gives 6 for serial and 5 for parallel. That number goes with the
        /// count and signal kind into the layout tree, which builds the entries.
        /// </summary>
        public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var routingStyle = (ushort)OpenDialogAndTestStream(ioFamilyProfile.IoStyle);

            var listen = new BookmarkLayoutRegistryTree(CheckMenuItemAndTestStream, ResolveDockingPaneAndTestStream, routingStyle)
            {
                queryHeaderAndcancelInitialized = queryHeaderAndcancelInitialized
            };

            var entries = listen.BuildDeviceIO(ioFamilyProfile);

            // Entries are post-processed only when the slot's host ID differs from the local ID.
            // Local slots are returned unchanged.
            if (!RegisterToolboxAndTestStream(ioFamilyProfile))
            {
                foreach (var entry in entries)
                {
                    DeleteProjectAndTestStream(entry);
                }
            }

            return entries;
        }

        /// <summary>
        /// True when the local NetManager ID equals the host ID in the profile's slot address.
        /// </summary>
        private bool RegisterToolboxAndTestStream(IoFamilyProfile urlList)
        {
            return (currentLineAndcancelInitialized.Services.LoadControl<NetManager>().LocalID == urlList.Slot.Address.HostID);
        }

        /// <summary>
        /// Wraps each component of the entry in a tree bound to a Terminal on the entry's host.
        /// Serial uses terminal 1 and parallel uses terminal 0. A default or unknown style throws.
        /// </summary>
        private void DeleteProjectAndTestStream(PaneContextRegistryTree urlList)
        {
            Func<Component, DeviceStreamRegistryTree> converter;

            var hostId = urlList.DeleteProcessAndTestStream.Address.HostID;

            switch (urlList.DeleteProcessAndTestStream.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.@default:
                    throw new InvalidOperationException();

                case RoutingAssignerArgs.IoStyle.serial:
                    // Index is cast to short, so indexes above short.MaxValue wrap negative.
                    converter = logbook => new TeltanexTypeRegistryTree(hostId, ResolveDockingPaneAndTestStream, new ResourceSetRegistryTree(new Terminal(hostId, 1), (short)logbook.Index, PRIRORA.Madi.MadiCommunicationsProtocol.Instance, logbook.Address));

                    break;

                case RoutingAssignerArgs.IoStyle.parallel:
                    converter = logbook => new ConditionListRegistryTree(hostId, ResolveDockingPaneAndTestStream, new ResourceSetRegistryTree(new Terminal(hostId, 0), (short)logbook.Index, PRIRORA.Madi.MadiCommunicationsProtocol.Instance, logbook.Address));

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // ToArray runs the lazy Select once, so every converter is built before the array is
            // handed on.
            var currentLine = urlList.RebuildIconAndTestStream.Select(converter).ToArray();

            urlList.JoinAndTestStream.UnregisterEditor(currentLine);
        }

        /// <summary>
        /// The finally block makes base.Dispose run even if the cleanup above throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    currentLineAndcancelInitialized = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    internal sealed class QueueTypeRegistryTree : DeviceSiteRegistryTree
    {
        public QueueTypeRegistryTree(ResourceFactoryRegistryTree urlList)
            : base(urlList)
        { }

        public override Signals ResolveDockingPaneAndTestStream
        {
            get { return Signals.serial; }
        }

        public override ushort CheckMenuItemAndTestStream 
        {
            get { return (ushort)1; }
        }

        public override uint queryHeaderAndcancelInitialized
        {
            // Passed as the layout tree's limit, so this subclass sets the largest possible uint
            // value.
            get { return UInt32.MaxValue; }
        }

        /// <summary>
        /// Maps serial to 6 and parallel to 5. The default style is rejected as invalid, and any
        /// other value is out of range.
        /// </summary>
        protected override int OpenDialogAndTestStream(RoutingAssignerArgs.IoStyle urlList)
        {
            switch (urlList)
            {
                case RoutingAssignerArgs.IoStyle.@default:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.serial:
                    return 6;
                case RoutingAssignerArgs.IoStyle.parallel:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    internal sealed class BuilderLayoutRegistryTree : AssistantStreamRegistryTree
    {
        private readonly PaneContextRegistryTree windowDisposedAndcancelInitialized;
        private readonly DomainDesignerRegistryTree<bool>[] handlerAndcancelInitialized;

        /// <summary>
        /// False maps to the default state and true maps to one.
        /// </summary>
        private static Gpio.State IncreaseServer(DomainDesignerRegistryTree<bool> urlList)
        {
            if (!urlList.FormattedValue)
                return Gpio.State.@default;

            return Gpio.State.one;
        }

        /// <summary>
        /// Matches Select's index overload. The zero-based position becomes a one-based GPIO
        /// number, so position 0 gives GPIO 1.
        /// </summary>
        private static Gpio DeleteReference(Gpio.State urlList, int cancelInitialized)
        {
            return new Gpio(cancelInitialized + 1, urlList);
        }

        public BuilderLayoutRegistryTree(PaneContextRegistryTree urlList, DomainDesignerRegistryTree<bool>[] cancelInitialized)
            : base(cancelInitialized.Length)
        {
            windowDisposedAndcancelInitialized = urlList;
            handlerAndcancelInitialized = cancelInitialized;
            
            // Registers the parameters with the pane context before listening to them.
            urlList.SortOutlineAndTestStream(cancelInitialized.Cast<LineSiteRegistryTree>().ToArray());
            // Each parameter must be a MemoryEditorRegistryTree<ushort, bool>; otherwise the cast
            // throws InvalidCastException.
            foreach (var item in handlerAndcancelInitialized)
            {
                ((MemoryEditorRegistryTree<ushort, bool>)item).ValueUpdated += CleanVector;
            }
        }

        public PaneContextRegistryTree PrintDeployment 
        {
            get { return windowDisposedAndcancelInitialized; }
        }

        public override int Index
        {
            get { return PrintDeployment.DeleteProcessAndTestStream.Index; }
        }

        /// <summary>
        /// Any single parameter change resends the full collection built from all the parameters,
        /// not just the one that changed.
        /// </summary>
        private void CleanVector(object urlList, ParameterValueEventArgs<bool> cancelInitialized)
        {
            AddReference(ReplaceSelection());
        }

        private GpioCollection ReplaceSelection()
        {
            // For values [true, false], this builds Gpio(1, one) and Gpio(2, default).
            return new GpioCollection(handlerAndcancelInitialized.Select(IncreaseServer).Select(DeleteReference).ToList());
        }
    }

    internal sealed class DiskScopeRegistryTree : BuilderConverterRegistryTree
    {
        private readonly PaneContextRegistryTree windowDisposedAndcancelInitialized;
        private readonly DomainDesignerRegistryTree<bool>[] handlerAndcancelInitialized;

        public DiskScopeRegistryTree(PaneContextRegistryTree urlList, DomainDesignerRegistryTree<bool>[] cancelInitialized)
            : base(cancelInitialized.Length)
        {
            windowDisposedAndcancelInitialized = urlList;
            handlerAndcancelInitialized = cancelInitialized;

            urlList.SortOutlineAndTestStream(cancelInitialized.Cast<LineSiteRegistryTree>().ToArray());
        }

        public PaneContextRegistryTree PrintDeployment
        {
            get { return windowDisposedAndcancelInitialized; }
        }

        public override int Index
        {
            get { return PrintDeployment.DeleteProcessAndTestStream.Index; }
        }

        /// <summary>
        /// Reverses the numbering used by BuilderLayoutRegistryTree. GPIO number 3 sets the
        /// parameter at index 2. Numbers outside 1 to Length are ignored. A state of one requests
        /// true, and any other state requests false.
        /// </summary>
        protected override void CloseDatabase()
        {
            foreach (var GpioList in base.States.GpioList.TestStream())
            {
                int item = GpioList.Number - 1;

                if (item >= 0 && item < handlerAndcancelInitialized.Length)
                {
                    handlerAndcancelInitialized[item].RequestSet(GpioList.Status == Gpio.State.one);
                }
            }
        }
    }

    /// <summary>
    /// Subclasses supply only RouterCard; the interface properties below are not available.
    /// </summary>
    internal abstract class PathDictionaryRegistryTree : IHostsRouterCard
    {
        public abstract Card041 RouterCard { get; }

        #region IHostsRouterCard members

        /// <summary>
        /// Throws on every access, like OperatingLevel and Trace.
        /// </summary>
        public VectorRegistryTree ReaderWriter
        {
            get { throw new NotSupportedException(); }
        }

        public DockingPaneTreeRegistryTree OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
