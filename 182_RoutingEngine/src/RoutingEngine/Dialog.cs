/*
 * Defines the pieces used when a route's activators become routines and streams: a terminal and
 * index value pair, a routine that finds or creates a stream for a node, an ordered chain of
 * streams, a shared registry of templates keyed by host, a routine factory, and the abstract
 * stream base. MenuDictionaryRegistryTree.QuoteOptions passes a route's activators to
 * ProcessCollectionRegistryTree.ConnectWindow, which builds one routine per activator until one
 * fails; on failure, LoadWindow is called on the routines already built.
 * DialogTreeRegistryTree.LoadControl resolves the source host to a template, gets a stream from it
 * and hands that stream to SplitStore. Each DeviceStreamRegistryTree takes a process-wide
 * increasing RuntimeUid when it is constructed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Value pairing a Terminal with a short index. ToString shows the terminal followed by the
	/// index in brackets, so terminal T with index 3 gives "T[3]".
	/// </summary>
	public struct ControlTokenRegistryTree
		: INetDecoratable, IEquatable<ControlTokenRegistryTree>
	{
		private readonly Terminal querySetAndcancelInitialized;
		private readonly short captionCollectionAndcancelInitialized;

        public ControlTokenRegistryTree(Terminal urlList, short cancelInitialized)
		{
			querySetAndcancelInitialized = urlList;
			captionCollectionAndcancelInitialized = cancelInitialized;
		}

        public Terminal ExtractFileAndTestStream
		{
			get { return querySetAndcancelInitialized; }
		}

        public short CloseNodeAndTestStream
		{
			get { return captionCollectionAndcancelInitialized; }
		}

		public override string ToString()
		{
			return new System.Text.StringBuilder().Append(ExtractFileAndTestStream).Append("[").Append(CloseNodeAndTestStream).Append("]").ToString();
		}

		/// <summary>
		/// Uses the same format as ToString, but the terminal part is formatted through netManager
		/// with flags; the index stays a plain number.
		/// </summary>
		public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
		{
			return new System.Text.StringBuilder().Append(ExtractFileAndTestStream.ToDecoratedString(netManager, flags)).Append("[").Append(CloseNodeAndTestStream).Append("]").ToString();
		}

		/// <summary>
		/// Both parts must match, which agrees with GetHashCode mixing the same two values.
		/// </summary>
		public bool Equals(ControlTokenRegistryTree other)
		{
			return ExtractFileAndTestStream.Equals(other.ExtractFileAndTestStream) && CloseNodeAndTestStream == other.CloseNodeAndTestStream;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			// Boxed values of any other type compare unequal, including a lone Terminal.
			return obj is ControlTokenRegistryTree && Equals((ControlTokenRegistryTree)obj);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply by 397 wrap on overflow instead of throwing in a checked
			// build.
			unchecked
			{
				return (querySetAndcancelInitialized.GetHashCode() * 397) ^ captionCollectionAndcancelInitialized.GetHashCode();
			}
		}
	}

    /// <summary>
    /// Routine that ProcessCollectionRegistryTree.TestStream picks when the activator's
    /// RegisterToolboxAndTestStream flag is set.
    /// </summary>
    internal sealed class DialogTreeRegistryTree : RegistryInfoRegistryTree
	{
        public DialogTreeRegistryTree(TeltanexFactoryRegistryTree urlList, Route.ActivatorHelperRegistryTree cancelInitialized)
            : base(urlList, cancelInitialized)
		{
			SortForm();
		}

		/// <summary>
		/// The result is stored in State as well as returned. State is UnknownNode when no template
		/// exists for the source host. It is UnknownStream when the template yields no stream and
		/// is not a ToolbarStackRegistryTree, InsufficientResources when the toolbar stack cannot
		/// create a stream, and otherwise Ok.
		/// </summary>
		protected override bool LoadControl()
		{
			TemplateSetRegistryTree sender = DisconnectDialog(NavigateSolution.Source.HostID);
			if (sender == null)
			{
				State = Result.UnknownNode;
				return false;
			}

			// An existing stream for this template is tried first; the toolbar-stack fallback runs
			// only when this returns null.
			InternalStream stream = RegistrySettingsRegistryTree.LoadControl(sender, NavigateSolution);
			if (stream == null)
			{
                ToolbarStackRegistryTree toolbarStack = sender as ToolbarStackRegistryTree;
				if (toolbarStack == null)
				{
					State = Result.UnknownStream;
					return false;
				}
				
					// The newly created stream is given the local host id as its owner.
					HostID owner = QuoteOptions.NavigateSolution.LocalID;
					stream = toolbarStack.ListMemory.JoinAspect(owner, NavigateSolution);
				
				if (stream == null)
				{
					State = Result.InsufficientResources;
					return false;
				}
			}

            // Reached only with a non-null stream, either found or newly created.
            SplitStore.UnregisterEditor(stream);
			State = Result.Ok;
			return true;
		}
	}

    /// <summary>
    /// Ordered chain of streams in which the last one added is the current end.
    /// </summary>
    sealed class EmulatorDesignerRegistryTree : System.Collections.Generic.IEnumerable<DeviceStreamRegistryTree>
	{
		private readonly System.Collections.Generic.List<DeviceStreamRegistryTree> urlList = new System.Collections.Generic.List<DeviceStreamRegistryTree>();

		public bool DetachBookmark
		{
			get { return urlList.Count > 0; }
		}

		/// <summary>
		/// Returns the last stream added, or null when the chain is empty.
		/// </summary>
		public DeviceStreamRegistryTree JoinAspect
		{
			get 
            {
                if (urlList.Count == 0) return null;
				return urlList[urlList.Count - 1];
			}
		}

		/// <summary>
		/// The first stream is always accepted. After that, a stream is appended only if it is a
		/// DatabaseEditorRegistryTree and the current last entry is a TreeNodeLoaderRegistryTree.
		/// For example, a chain of one TreeNodeLoader plus a DatabaseEditor becomes two entries and
		/// returns true. A rejection returns false and leaves the list unchanged.
		/// </summary>
		public bool UnregisterEditor(DeviceStreamRegistryTree cancelInitialized)
		{
			if (urlList.Count > 0)
			{
				if (!(cancelInitialized is DatabaseEditorRegistryTree)) return false;
				if (!(urlList[urlList.Count - 1] is TreeNodeLoaderRegistryTree)) return false;
			}
			urlList.Add(cancelInitialized);
			return true;
		}

		public void InsertPane()
		{
			urlList.Clear();
		}

		#region Implementation of IEnumerable

        public System.Collections.Generic.IEnumerator<DeviceStreamRegistryTree> GetEnumerator()
		{
			return urlList.GetEnumerator();
		}

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}

    /// <summary>
    /// MEF export with the Shared creation policy, so the container hands out a single instance;
    /// the private importing constructor leaves creation to the container.
    /// </summary>
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	public sealed class MenuDictionaryRegistryTree
	{
        private readonly ToolboxStackRegistryTree<HostID, TemplateSetRegistryTree> urlList = new ToolboxStackRegistryTree<HostID, TemplateSetRegistryTree>();

		[System.ComponentModel.Composition.ImportingConstructor]
		private MenuDictionaryRegistryTree()
		{
		}

        internal ToolboxStackRegistryTree<HostID, TemplateSetRegistryTree> JoinAspect
		{
			get { return urlList; }
		}

        /// <summary>
        /// Looks up the template registered under the host id through the collection's InsertPane.
        /// </summary>
        public TemplateSetRegistryTree UnregisterEditor(HostID cancelInitialized)
		{
			return JoinAspect.InsertPane(cancelInitialized);
		}

        /// <summary>
        /// Registers the template under its own QuoteSymbol. The cancelInitialized event fires only
        /// when the collection's TestStream accepts the template; otherwise the method returns
        /// false and raises no event.
        /// </summary>
        public bool InsertPane(TemplateSetRegistryTree cancelInitialized)
		{
			if (!JoinAspect.TestStream(cancelInitialized.QuoteSymbol, cancelInitialized)) return false;
            SplitStore(new RegistrationEventArgs<HostID>(cancelInitialized.QuoteSymbol));
			return true;
		}

        /// <summary>
        /// parentVersion is raised before DetachBookmark is called on the collection, so handlers
        /// run before the id is passed to it. When JoinAspect rejects the id, the method returns
        /// false and raises no event.
        /// </summary>
        public bool LoadControl(HostID cancelInitialized)
		{
			if (!JoinAspect.JoinAspect(cancelInitialized)) return false;

            DisconnectDialog(new RegistrationEventArgs<HostID>(cancelInitialized));
			JoinAspect.DetachBookmark(cancelInitialized);
			return true;
		}

        /// <summary>
        /// On failure, LoadWindow is called on each routine built with Ok state before the failing
        /// one, and the failing state is returned. The failing routine is not in luaState and gets
        /// no call.
        /// </summary>
        internal Result QuoteOptions(Route cancelInitialized, TeltanexFactoryRegistryTree limitOptions)
        {
            List<RegistryInfoRegistryTree> luaState;
            Result result = ProcessCollectionRegistryTree.ConnectWindow(limitOptions, cancelInitialized.ExtractActivatorAndTestStream, out luaState);
            if (result != Result.Ok)
            {
                foreach (RegistryInfoRegistryTree executionOptions in luaState) 
                    executionOptions.LoadWindow();
            }

            return result;
        }

        /// <summary>
        /// Builds a routine only for activators with at least one FindPageAndTestStream entry and
        /// calls LoadWindow on it at once. The result is always Ok.
        /// </summary>
        internal Result NavigateSolution(Route urlList, TeltanexFactoryRegistryTree cancelInitialized)
        {
            foreach (Route.ActivatorHelperRegistryTree activator in urlList.ExtractActivatorAndTestStream)
            {
                if (activator.FindPageAndTestStream.Any())
                    ProcessCollectionRegistryTree.TestStream(cancelInitialized, activator).LoadWindow();
            }

            return Result.Ok;
        }

        public event System.EventHandler<RegistrationEventArgs<HostID>> cancelInitialized;
        /// <summary>
        /// The handler is copied to a local before the null test, so an unsubscribe on another
        /// thread between the test and the call cannot lead to invoking null.
        /// </summary>
        private void SplitStore(RegistrationEventArgs<HostID> urlList)
		{
            System.EventHandler<RegistrationEventArgs<HostID>> cancelInitialized = this.cancelInitialized;
			if (cancelInitialized != null) cancelInitialized(this, urlList);
		}

        public event System.EventHandler<RegistrationEventArgs<HostID>> parentVersion;
        private void DisconnectDialog(RegistrationEventArgs<HostID> urlList)
		{
            // Same local-copy pattern as SplitStore, applied to parentVersion.
            System.EventHandler<RegistrationEventArgs<HostID>> cancelInitialized = parentVersion;
			if (cancelInitialized != null) cancelInitialized(this, urlList);
		}
	}

    internal static class ProcessCollectionRegistryTree
    {
        /// <summary>
        /// Select is lazy, so routines are built one at a time, and building stops at the first
        /// whose State is not Ok. Later activators are never turned into routines, and
        /// parentVersion holds only the earlier Ok routines. An empty sequence gives Ok and an
        /// empty list.
        /// </summary>
        public static Result ConnectWindow(TeltanexFactoryRegistryTree urlList, IEnumerable<Route.ActivatorHelperRegistryTree> cancelInitialized, out List<RegistryInfoRegistryTree> parentVersion)
        {
            parentVersion = new List<RegistryInfoRegistryTree>();
            foreach (RegistryInfoRegistryTree routine in cancelInitialized.Select(activator => TestStream(urlList, activator)))
            {
                if (routine.State != Result.Ok)
                    return routine.State;

                parentVersion.Add(routine);
            }

            return Result.Ok;
        }

        public static RegistryInfoRegistryTree TestStream(TeltanexFactoryRegistryTree urlList, Route.ActivatorHelperRegistryTree cancelInitialized)
        {
            if (cancelInitialized.RegisterToolboxAndTestStream)
                return new DialogTreeRegistryTree(urlList, cancelInitialized);
            return new MemoryInfoRegistryTree(urlList, cancelInitialized);
        }
    }

    public abstract class DeviceStreamRegistryTree
        : IEquatable<DeviceStreamRegistryTree>, INetDecoratable, RegistrySetStubLoader
	{
		private HostID firstUserDataAndcancelInitialized;
		private HostID colorAndcancelInitialized;
		private Signals previousMessageAndcancelInitialized;
		private Address timerHeaderAndcancelInitialized;
		private Address keywordsSetAndcancelInitialized;
		private uint addressCacheAndcancelInitialized;
		private short sessionLengthAndcancelInitialized;

        public abstract object DeepClone();

		/// <summary>
		/// Counter shared by all instances for RuntimeUid, guarded by
		/// parentFontAndcancelInitialized. The first instance gets 1, the next gets 2, and so on.
		/// </summary>
		private static uint firstCancelAndcancelInitialized = 1;
		private static readonly object parentFontAndcancelInitialized = new object();

        protected DeviceStreamRegistryTree(HostID urlList, HostID cancelInitialized, Signals parentVersion,
                                 Address childUrl, Address userDataID)
		{
			ServerId = urlList;
			NodeID = cancelInitialized;
			Signal = parentVersion;
			Source = childUrl;
			Destination = userDataID;
			// The lock makes the read and the increment one step, so two concurrent constructions
			// cannot read the same value.
			lock (parentFontAndcancelInitialized)
			{
				RuntimeUid = firstCancelAndcancelInitialized++;
			}
		}

		public HostID ServerId
		{
			get { return firstUserDataAndcancelInitialized; }
			private set { firstUserDataAndcancelInitialized = value; }
		}

		public HostID NodeID
		{
			get { return colorAndcancelInitialized; }
			private set { colorAndcancelInitialized = value; }
		}

		public Signals Signal
		{
			get { return previousMessageAndcancelInitialized; }
			private set { previousMessageAndcancelInitialized = value; }
		}

		public Address Source
		{
			get { return timerHeaderAndcancelInitialized; }
			private set { timerHeaderAndcancelInitialized = value; }
		}

		public Address Destination
		{
			get { return keywordsSetAndcancelInitialized; }
			private set { keywordsSetAndcancelInitialized = value; }
		}

		public uint RuntimeUid
		{
			get { return addressCacheAndcancelInitialized; }
			private set { addressCacheAndcancelInitialized = value; }
		}

		public short UsageCount
		{
			get { return sessionLengthAndcancelInitialized; }
			private set { sessionLengthAndcancelInitialized = value; }
		}

        /// <summary>
        /// Always succeeds; no upper bound is checked.
        /// </summary>
        internal bool UpdatePackageAndTestStream()
		{
			++UsageCount;
			return true;
		}

        /// <summary>
        /// Refuses at zero, so this path never drives UsageCount negative. For example, from 1 it
        /// goes to 0 and returns true, and the next call returns false.
        /// </summary>
        internal bool ExitOutlineAndTestStream()
		{
			if (UsageCount == 0) return false;
			--UsageCount;
			return true;
		}

		/// <summary>
		/// Compares only ServerId, NodeID, Signal, Source and Destination, so two separately built
		/// streams with the same endpoints are equal despite different RuntimeUid or UsageCount.
		/// This typed overload does not compare runtime types.
		/// </summary>
		public bool Equals(DeviceStreamRegistryTree other)
		{
			return !ReferenceEquals(null, other) && (ReferenceEquals(this, other) || other.ServerId.Equals(ServerId) && other.NodeID.Equals(NodeID) && other.Signal == Signal && other.Source == Source && other.Destination == Destination);
		}

		public override bool Equals(object other)
		{
			// Runtime types must match exactly here, so instances of different subclasses are
			// unequal through object.Equals.
			if (ReferenceEquals(null, other) || other.GetType() != GetType()) return false;
			return Equals((DeviceStreamRegistryTree)other);
		}

		/// <summary>
		/// Hashes the same five fields that Equals compares, using the multiply-by-397-and-xor
		/// pattern; unchecked allows wrap-around.
		/// </summary>
		public override int GetHashCode()
		{
            unchecked
            {
                int hashCode = ServerId.GetHashCode();
                hashCode = (hashCode * 397) ^ NodeID.GetHashCode();
                hashCode = (hashCode * 397) ^ Signal.GetHashCode();
                hashCode = (hashCode * 397) ^ Source.GetHashCode();
                hashCode = (hashCode * 397) ^ Destination.GetHashCode();
                return hashCode;
            }
		}

		public override string ToString()
		{
			return string.Format("Node {0} streams {1}", NodeID, Signal);
		}

		public virtual string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
		{
			// NodeID is wrapped in an Address and resolved to a domain name through netManager, so
			// the text shows a name rather than the raw id.
			DomainName name = netManager.Domains.Lookup(new Address(NodeID));
			return string.Format("Node {0} streams {1}", name, Signal);
		}
	}
}
