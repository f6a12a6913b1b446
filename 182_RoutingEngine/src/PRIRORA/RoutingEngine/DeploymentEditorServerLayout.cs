/*
 * Base class for a node's stream registry. It accepts only streams whose NodeID equals the host's
 * HostID and sorts them into four synchronized lists by kind. ShowXmlFile binds an optional
 * context, calls QuotePath, and when UsageCount is then 1 asks the state changer to start the
 * stream. EditDrive calls RegisterBitmap and, once UsageCount reaches 0, asks the state changer to
 * stop the stream, clears the bound context and removes the stream from its list unless the
 * subclass's ExitActivator says to keep it.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    [PublicAPI]
    public abstract class DeploymentEditorServerLayout
    {
        /// <summary>
        /// Internal, so only types in this assembly can derive from it; the host supplies
        /// SortReference for every stream check.
        /// </summary>
        internal DeploymentEditorServerLayout([NotNull] Host host,
                                       [NotNull] IconScopeServerLayout stateChanger)
        {
            this.host = host;
            this.stateChanger = stateChanger;
        }

        /// <summary>
        /// Shared by all instances; start and stop failures are traced here as errors.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore =
          new SeverityTraceSource("Routing.Streams.StreamingNode", true);

        /// <summary>
        /// Every accepted stream's NodeID must equal this value.
        /// </summary>
        public HostID SortReference => host.Address.HostID;

        internal SynchronizedList<InternalStream> CleanAddin => internalStreams;
        internal SynchronizedList<SelectionTokenServerLayout> AttachNode => txStreams;
        internal SynchronizedList<ViewInvokerServerLayout> InsertSymbol => viewInvokerStreams;
        internal SynchronizedList<SymbolScopeServerLayout> CheckMenuItem => rxStreams;

        private readonly SynchronizedList<InternalStream> internalStreams = new SynchronizedList<InternalStream>();
        private readonly SynchronizedList<SelectionTokenServerLayout> txStreams = new SynchronizedList<SelectionTokenServerLayout>();
        private readonly SynchronizedList<ViewInvokerServerLayout> viewInvokerStreams = new SynchronizedList<ViewInvokerServerLayout>();
        private readonly SynchronizedList<SymbolScopeServerLayout> rxStreams = new SynchronizedList<SymbolScopeServerLayout>();

        private readonly Host host;
        private readonly IconScopeServerLayout stateChanger;

        protected bool NavigateDialog([CanBeNull] DiskSetServerLayout stream)
        {
            // A null stream gives false, so the methods that call this return InvalidStream
            // instead of throwing.
            return stream != null && stream.NodeID == SortReference;
        }

        protected Result CopyEmulator([NotNull] DiskSetServerLayout stream)
        {
            if (!NavigateDialog(stream))
            {
                return Result.InvalidStream;
            }

            // The checks run in a fixed order, so a stream that matches more than one kind goes
            // only into the first matching list; InternalStream wins over the other three.
            if (stream is InternalStream)
            {
                internalStreams.Add(stream as InternalStream);
                return Result.Ok;
            }

            if (stream is SymbolScopeServerLayout)
            {
                rxStreams.Add(stream as SymbolScopeServerLayout);
                return Result.Ok;
            }

            if (stream is SelectionTokenServerLayout)
            {
                txStreams.Add(stream as SelectionTokenServerLayout);
                return Result.Ok;
            }

            if (stream is ViewInvokerServerLayout)
            {
                viewInvokerStreams.Add(stream as ViewInvokerServerLayout);
                return Result.Ok;
            }

            // Streams of any other kind are not stored.
            return Result.NotSupported;
        }

        protected Result UpdateDisk([NotNull] DiskSetServerLayout stream)
        {
            if (!NavigateDialog(stream))
            {
                return Result.InvalidStream;
            }

            if (stream is InternalStream)
            {
                // Ok is returned without checking whether the list actually held the stream.
                internalStreams.Remove(stream as InternalStream);
                return Result.Ok;
            }

            if (stream is SymbolScopeServerLayout)
            {
                rxStreams.Remove(stream as SymbolScopeServerLayout);
                return Result.Ok;
            }

            if (stream is SelectionTokenServerLayout)
            {
                txStreams.Remove(stream as SelectionTokenServerLayout);
                return Result.Ok;
            }

            if (stream is ViewInvokerServerLayout)
            {
                viewInvokerStreams.Remove(stream as ViewInvokerServerLayout);
                return Result.Ok;
            }

            return Result.NotSupported;
        }

        internal Result ShowXmlFile([NotNull] DiskSetServerLayout stream, DiskSetServerLayout context = null)
        {
            if (!NavigateDialog(stream)) { return Result.InvalidStream; }

            // The finally block runs on every exit from the try, including exceptions from
            // AttachContext, QuotePath or the state changer.
            try
            {
                // Binding happens before QuotePath because AttachContext binds only while
                // UsageCount is still 0, that is, before this use is counted.
                AttachContext(stream, context);

                if (!stream.QuotePath())
                {
                    return Result.InvalidStream;
                }

                // Start stream only for the first time
                if (stream.UsageCount == 1)
                {
                    // After QuotePath, a count of 1 marks the first user; later users share the
                    // already started stream.
                    var returnCode = stateChanger.SearchPartition(DeviceTypeServerLayout.nextPropStore, stream);
                    if (returnCode != Result.Ok)
                    {
                        nextPropStore.TraceEvent(TraceEventType.Error, 0,
                                                 "IncrementStreamUsage encountered problem starting stream {0}: {1}",
                                                 stream, returnCode);

                        // This undoes the QuotePath above, so UsageCount returns to 0 and the
                        // finally block clears the context bound in this call.
                        stream.RegisterBitmap();
                        return returnCode;
                    }
                }

                return Result.Ok;
            }
            finally
            {
                // Remove bound stream context if any stream starting error occured.
                if (stream is RegistryServerLayout boundStreamContext && stream.UsageCount == 0)
                {
                    boundStreamContext.ListFile = null;
                }
            }
        }


        internal Result EditDrive([NotNull] DiskSetServerLayout stream)
        {
            if (!NavigateDialog(stream)) { return Result.InvalidStream; }

            // If RegisterBitmap fails, nothing is stopped or removed.
            if (!stream.RegisterBitmap()) { return Result.InvalidStream; }

            if (stream.UsageCount == 0)
            {
                // A stop failure is only traced; cleanup still runs and Ok is returned.
                var returnCode = stateChanger.SearchPartition(DeviceTypeServerLayout.syncObjectCache, stream);
                if (returnCode != Result.Ok)
                {
                    nextPropStore.TraceEvent(TraceEventType.Error, 0,
                                             "DecrementStreamUsage encountered problem stopping stream {0}: {1}",
                                             stream, returnCode);
                }

                if (stream is RegistryServerLayout boundStreamContext)
                {
                    boundStreamContext.ListFile = null;
                }

                // Streams the subclass reports as registered stay listed so they can be started
                // again; others are removed.
                if (!ExitActivator(stream))
                {
                    UpdateDisk(stream);
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// A context that is not a ContextStackServerLayout binds null, because of the as cast; a
        /// stream already in use keeps its current binding.
        /// </summary>
        private static void AttachContext([NotNull] DiskSetServerLayout stream, DiskSetServerLayout context)
        {
            if (context == null)
            {
                return;
            }

            var reference = context as ContextStackServerLayout;
            var boundStream = stream as RegistryServerLayout;

            if (boundStream != null && stream.UsageCount == 0)
            {
                boundStream.ListFile = reference;
            }
        }

        /// <summary>
        /// Decides whether a stream whose usage has reached zero stays in the lists.
        /// </summary>
        protected abstract bool ExitActivator(DiskSetServerLayout stream);
    }
}
