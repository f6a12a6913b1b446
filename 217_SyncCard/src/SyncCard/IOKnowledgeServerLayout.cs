/*
 * Supplies a placeholder that returns true for every pane and bitmap request and no solution, plus
 * a rights class that wraps a trace source and a pane-formatting callback in two objects. The
 * constructor creates both wrappers. SearchPartition then describes the given host, binds each
 * wrapper to the first Quote of its matching list through the OutlineManager service, and
 * registers the host's domains with the NetManager service.
 */
#define TRACE

using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Assigner.ArtifactLabels.ProcessWrappers;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Rights;
using PRIRORA.Options;
using SyncCard.Editor.Views;
using PRIRORA.FtdiComms;
using PRIRORA.SolraLor;

namespace SyncCard
{
    class LineInfoServerLayout : MenuResolverServerLayout
    {
        public LineInfoServerLayout()
        {

        }

        /// <inheritdoc />
        public bool FormatPane(EditorSetServerLayout nextPropStore)
        {
            return true;
        }

        /// <inheritdoc />
        public bool PrintBitmap(EditorSetServerLayout nextPropStore)
        {
            return true;
        }

        /// <inheritdoc />
        public LineTreeServerLayout CheckSolution(EditorSetServerLayout nextPropStore, byte syncObjectCache)
        {
            // Returning null means no LineTreeServerLayout is produced for any input, whatever the
            // byte argument.
            return null;
        }
    }

    #region MIDI Rights

    /// <summary>
    /// Defines the Rights for MIDI Composite Class Devices.
    /// </summary>
    public abstract class ViewSiteServerLayout
    {
        /// <summary>
        /// Called when MIDI device being asked to register device.
        /// </summary>
        public abstract void SearchPartition(StoreTableServerLayout nextPropStore, SubHost syncObjectCache);
    }

    /// <summary>
    /// Implements a MIDI Composite Class Device Rights.
    /// </summary>
    sealed class AssistantResolverServerLayout : ViewSiteServerLayout
    {
        // Fields
        private readonly DriveServiceServerLayout nextPropStore;
        private readonly IconManagerServerLayout syncObjectCache;

        // Constructors
        public AssistantResolverServerLayout(PRIRORA.Severity.SeverityTraceSource nextPropStore, MenuResolverServerLayout syncObjectCache)
        {
            this.nextPropStore = new DriveServiceServerLayout(nextPropStore);
            // The icon manager receives the caller's FormatPane as its callback, bound to that
            // caller instance.
            this.syncObjectCache = new IconManagerServerLayout(nextPropStore, new Func<EditorSetServerLayout, bool>(syncObjectCache.FormatPane));
        }

        // Properties
        public DriveServiceServerLayout DeployIcon
        {
            get { return nextPropStore; }
        }

        public IconManagerServerLayout PrintStub
        {
            get { return syncObjectCache; }
        }

        // Methods
        public override void SearchPartition(StoreTableServerLayout nextPropStore, SubHost syncObjectCache)
        {
            PluginTypeServerLayout serverConnectedSlideFolder = new PluginTypeServerLayout(syncObjectCache, new DatabaseResolverServerLayout());

            var serverConnectedSlideTemplate = nextPropStore.Services.DisconnectAspect<PRIRORA.GpiIO.OutlineManager>();
            // First() throws InvalidOperationException when NavigateDialog is empty, so the host
            // description needs at least one entry here.
            serverConnectedSlideTemplate.DisconnectAspect.QuoteReference(this.nextPropStore, serverConnectedSlideFolder.NavigateDialog.First().Quote);
            // An empty CopyEmulator throws at this point, after the drive service has already been
            // bound.
            serverConnectedSlideTemplate.QuoteReference.QuoteReference(this.syncObjectCache, serverConnectedSlideFolder.CopyEmulator.First().Quote);

            // ToArray takes a snapshot of the domains before they are registered.
            nextPropStore.Services.DisconnectAspect<NetManager>().Domains.Register(serverConnectedSlideFolder.ShowXmlFile.ToArray());
        }
    }
    #endregion
}
