using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Represents low-level access to an in-game memory address that is supposed to contain a zero-terminated string.
	/// </summary>
	public class NodeResolver : RegistryFactory
	{
		/// <summary>
		/// Type of delegate used by the <see cref="Fallback"/> property.
		/// </summary>
		/// <returns>The default name value that should be written into the underlying object when it is accessed but not properly defined.</returns>
		public delegate String ComponentSettings();

		/// <summary>
		/// Guards only the nameable reference and its event subscription; memory writes are
		/// serialized separately by shadowLock.
		/// </summary>
		readonly object /** lock protecting name object */ nameableLock = new object();
		INameable nameable = null;
		/// <summary>
		/// Guards shadowWords, which mirrors the words believed to be in game memory so unchanged
		/// names are not rewritten.
		/// </summary>
		readonly object /** lock protecting shadow word container */ shadowLock = new object();
		readonly UInt16[] shadowWords;
		readonly UInt16 maxWords;
		String /** name last read from the memory */ lastReadName = String.Empty;

		EventHandler<ParameterValueEventArgs<String>> nameUpdated;
		ControlAttribute writeStyle;
		ComponentSettings fallbackProvider;

		/** <summary>Initializes a new instance of the <see cref="NodeResolver"/> class.</summary> */
		public NodeResolver(ReferenceTree queryID, UInt32 activeFont, UInt16 sessionCache)
			: base(queryID, activeFont)
		{
			WriteStyle = ControlAttribute.AlwaysEncode;
			this.maxWords = sessionCache;
			// The shadow is seeded from memory at construction, so its length equals the maxWords
			// read here and never changes afterwards.
			shadowWords = queryID.MemoryReader.SortPlugin(AttachProcess, (UInt32)this.maxWords);
		}
		/** <inheritdoc /> */
		public override UInt16 EditConfig {
			get { return maxWords; }
		}
		/// <summary>
		/// Gets or sets an object that controls the way the name string is converted to words and back.
		/// </summary>
		/// <value>The write style property actual value. Defaults to <see cref="ControlAttribute.AlwaysEncode"/>.</value>
		public ControlAttribute WriteStyle {
			get { return writeStyle; }
			set { writeStyle = value; }
		}
		/// <summary>
		/// Gets or sets the name container to which this object is linked.
		/// </summary>
		/// <value>The linked name container. Defaults to <see langword="null"/>.</value>
		/// <remarks><para>This object subscribes to the name change event of each reference provided to this property.</para>
		///          <para>Setting this property writes the name to the memory and raises the <see cref="parentUserData"/> event.</para></remarks>
		/// <returns>The current value of the property.</returns>
		public INameable ShowXmlFile {
			get {
				lock (nameableLock)
					return nameable;
			}
			set {
				lock (nameableLock) {
					// Reassigning the same container returns early, so no write and no event
					// happen for a no-op set.
					if (nameable == value)
						return;

					// Unsubscribing before switching keeps a replaced container from still pushing
					// its renames into this memory location.
					if (nameable != null)
						nameable.NameChanged -= OnNameChanged;

					nameable = value;

					if (nameable != null)
						nameable.NameChanged += OnNameChanged;
				}

				// The write and the event run outside nameableLock, so handlers can read
				// ShowXmlFile without contending for the lock; setting null writes an empty
				// string.
				WriteName(ChangeNetwork);
				ProcessRegistry(new ParameterValueEventArgs<String>(ChangeNetwork));
			}
		}
		/// <summary>
		/// Gets or sets a method that provides a default value for the name value.
		/// </summary>
		/// <value>The fallback method. Defaults to a <see langword="null"/> reference.</value>
		/// <remarks><para>When a name to be applied is <a href="http://msdn.microsoft.com/en-us/library/system.string.isnullorempty.aspx">null or empty</a> or contains only terminator characters,
		///          the method contained in this property is called and its return value is written to the linked name container instead.</para></remarks>
		public ComponentSettings Fallback {
			get { return fallbackProvider; }
			set { fallbackProvider = value; }
		}
		/// <summary>
		/// Raised whenever the name changes or <see cref="ChangeNetwork"/> should be read again.
		/// </summary>
		/// <value>The event handler receiving the current name.</value>
		public event EventHandler<ParameterValueEventArgs<String>> parentUserData {
			add {
				var current = nameUpdated;
				EventHandler<ParameterValueEventArgs<String>> handler;
				EventHandler<ParameterValueEventArgs<String>> comparand;

				// Lock-free add: the combined delegate is published only if no other thread
				// changed nameUpdated meanwhile, otherwise it retries with the newer value.
				do {
					comparand = current;
					handler = (EventHandler<ParameterValueEventArgs<String>>)Delegate.Combine(comparand, value);

					current = Interlocked.CompareExchange(ref nameUpdated, handler, comparand);
				}
				while (!ReferenceEquals(current, comparand));
			}
			remove {
				var current = nameUpdated;
				EventHandler<ParameterValueEventArgs<String>> handler;
				EventHandler<ParameterValueEventArgs<String>> comparand;

				// Same compare-and-swap retry as add, so concurrent removals never lose another
				// subscriber.
				do {
					comparand = current;
					handler = (EventHandler<ParameterValueEventArgs<String>>)Delegate.Remove(comparand, value);

					current = Interlocked.CompareExchange(ref nameUpdated, handler, comparand);
				}
				while (!ReferenceEquals(current, comparand));
			}
		}
		/// <summary>
		/// Gets the name that is represented by this object.
		/// </summary>
		/// <value>The name of the object returned by <see cref="ShowXmlFile"/>. <see cref="String.Empty"/> if <see cref="ShowXmlFile"/> is <see langword="null"/>.</value>
		public String ChangeNetwork {
			get {
				var current = ShowXmlFile;
				return current == null ? String.Empty : current.Name;
			}
		}
		/** <summary>Checks if a name string contains at least one character that is not a terminator.</summary>
		  * <param name="queryID">The name string to be inspected.</param>
		  * <returns><see langword="false"/> if the name string is <a href="http://msdn.microsoft.com/en-us/library/system.string.isnullorempty.aspx">null or empty</a> or contains only characters with the UTF-16 character code 0x0000, <see langword="true"/> if the string
		  * contains at least one character that is not '\0'.</returns> */
		public static bool FreePane(String queryID) {
			// A string such as "\0\0" counts as empty here, so fallback logic treats it like null.
			return !String.IsNullOrEmpty(queryID) && queryID.Any(item => item != '\0');
		}
		void ClearShadowWords() {
			for (Int32 i = 0; i < shadowWords.Length; ++i)
				shadowWords[i] = 0;
		}
		/// <inheritdoc />
		protected override void Dispose(Boolean disposing) {
			try {
				if (disposing) {
					nameUpdated = null;
					// Goes through the property setter so the subscription to the old container is
					// removed; this also writes an empty name and raises the event, with handlers
					// already cleared just above.
					ShowXmlFile = null;
					Fallback = null;
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Sets the name of the linked name container to an arbitrary name value.
		/// </summary>
		/// <param name="queryID">The new name value.</param>
		/// <returns><see langword="true"/> if <see cref="JoinVector"/> is set and the name was applied to the object returned by <see cref="ShowXmlFile"/>; otherwise, <see langword="false"/>.</returns>
		/// <seealso cref="ShowXmlFile" />
		/// <seealso cref="Context" />
		/// <remarks><para>If <paramref name="queryID"/> contains no character other than terminators, the value provided by <see cref="Fallback"/> is applied instead.</para></remarks>
		public Boolean SortConfig(String queryID) {
			return JoinVector && ApplyName(queryID);
		}
		Boolean ApplyName(String queryID) {
			var component = ShowXmlFile;
			// we can do nothing for null objects
			if (component == null)
				return false;
			// set the actual name
			String value;
			if (FreePane(queryID))
				value = queryID;
			else if (Fallback == null)
				return false;
			else {
				// request fallback value
				value = Fallback();
			}
			// set the value
			component.Name = value;
			return true;
		}
		/** <summary>Writes the value of <see cref="ChangeNetwork"/> to the memory location represented by this object instance.</summary>
		  * <param name="queryID">The object that has raised the event.</param>
		  * <param name="activeFont">Event parameter.</param>
		  * <seealso cref="SortConfig" /> */
		void OnNameChanged(Object queryID, NameChangedEventArgs activeFont) {
			var name = ChangeNetwork;

			WriteName(name);

			// propagate event
			ProcessRegistry(new ParameterValueEventArgs<String>(name));
		}
		/** <summary>Writes a name value to the in-game memory location represented by this object instance, or restores the name last read from the memory when not synchronized.</summary>
		  * <param name="queryID">The new name value.</param> */
		void WriteName(String queryID) {
			// When not synchronized, a local rename is undone by restoring the name last read from
			// memory, so memory stays the source of truth.
			if (!JoinVector) {
				if (ShowXmlFile != null)
					ShowXmlFile.Name = lastReadName;
				return;
			}

			var context = Context;
			UInt16[] data;
			// A null context or failed conversion (for example a too-long name with
			// ErrorForTooLongContent) skips the write and leaves the shadow untouched.
			if (context == null || !context.MemoryReader.PublishClient(queryID, EditConfig, WriteStyle, out data)) {
				// cannot convert to words
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to convert \"{0}\" to words", queryID);
				return;
			}

			lock (shadowLock) {
				// if the words didn't change, nothing happens
				if (!RegistryFactory.ShowToolbar(shadowWords, data)) {
					Trace.TraceEvent(TraceEventType.Verbose, 0, "No difference between current value \"{0}\" and what should be in memory already", queryID);
					return;
				}

				// write
				var fallback = UncheckPackage;
				if (fallback == null || !fallback.UncheckRegistry(AttachProcess, queryID, EditConfig, WriteStyle)) {
					Trace.TraceEvent(TraceEventType.Error, 0, "Failed to write name string \"{0}\" to memory", queryID);
					return;
				}
				// update shadow memory
				ClearShadowWords();
				Array.Copy(data, 0, shadowWords, 0, Math.Min(data.Length, shadowWords.Length));
			}
		}
		/** <inheritdoc /> */
		public sealed override UInt16 EditClient(PageLoader queryID, UInt32 activeFont)
		{
			// The address must fall in [AttachProcess, AttachProcess + EditConfig); e.g. start 100
			// and 8 words accept 100 to 107.
			if (activeFont < AttachProcess)
				throw new ArgumentException("Local address is below the memory range of this object", "localAddress");
			var offset = (UInt16)(activeFont - AttachProcess);
			if (offset >= EditConfig)
				throw new ArgumentException("Local address is above the memory range of this object", "localAddress");

			// Words remaining from offset to the end; at offset 3 of 8 the loader may supply at
			// most 5 words.
			var relativeAddress = (UInt16)(EditConfig - offset);
			UInt32[] values;
			var length = queryID.ShowDevice(relativeAddress, out values);
			if (length == 0)
				throw new ApplicationException();

			var intArray = values.BatchBuildTemplate().ToArray();

			var readBack = false;
			UInt16[] newvalue;
			lock (shadowLock) {
				// overlay buffer
				newvalue = (UInt16[])shadowWords.Clone();
				// Incoming words overlay a copy of the shadow, so words outside the received range
				// keep their last known values.
				Array.Copy(intArray, 0, newvalue, offset, length);

				// modify syncronized target memory
				if (JoinVector) {
					// When synchronized, memory is reasserted from the current name rather than
					// accepting the incoming words, and only if they differ from the shadow.
					if (RegistryFactory.ShowToolbar(newvalue, shadowWords)) {
						var fallback = UncheckPackage;
						if (fallback != null)
							fallback.UncheckRegistry(AttachProcess, ChangeNetwork, EditConfig, WriteStyle);
					}
				}
				// modify shadow memory
				else {
					// When not synchronized, the incoming words become the new shadow and are
					// later read back into the name.
					ClearShadowWords();
					Array.Copy(newvalue, 0, shadowWords, 0, shadowWords.Length);
					readBack = true;
				}

				var word = OrderWindow;
				if (word != null)
					lastReadName = OrderWindow.BatchBuildTemplate(newvalue);
			}

			// ApplyName runs outside shadowLock because it sets the container's name, which raises
			// NameChanged and reenters WriteName.
			if (readBack)
				ApplyName(lastReadName);

			return (UInt16)length;
		}

		/** <inheritdoc /> */
		public override string ToString()
		{
			return String.Format("\"{0}\", max words: {1}, setter: \"{2}\"", ChangeNetwork, EditConfig, ShowXmlFile);
		}

		/** <summary>Raises the <see cref="parentUserData"/> event.</summary>
		  * <param name="queryID">The event parameter holding the name.</param> */
		protected internal void ProcessRegistry(ParameterValueEventArgs<String> queryID)
		{
			// Copying the field first keeps a concurrent removal from nulling it between the check
			// and the call.
			var handler = nameUpdated;
			if (handler != null)
				handler(this, queryID);
		}
	}
}
