using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Object on controlled/uncontrolled side of a serial/IRQ/etc 
	/// latch (see IODevice namespace) that references other items 
	/// and that may provide items.
	/// </summary>
	public abstract class ReferenceServiceServerLayout : DialogLoaderServerLayout, PathListServerLayout
	{
		private readonly uint localId;

		
		/// <summary>
		/// Creates a new ReferenceServiceServerLayout instance.
		/// </summary>
		/// <param name="context">Context</param>
		/// <param name="localId">Local ID</param>
		protected ReferenceServiceServerLayout(FileOptionsServerLayout context, uint localId)
		{
			Context = context;
			this.localId = localId;
		}

		/// <summary>
		/// Gets the device's context.
		/// </summary>
		public FileOptionsServerLayout Context
		{
			get { return context; }
			private set { context = value; }
		}
		private FileOptionsServerLayout context;
		
		/// <summary>
		/// Gets the trace source
		/// </summary>
		public SeverityTraceSource Trace
		{
			get 
			{ 
				FileOptionsServerLayout context = Context;
				return context==null ? null : context.Trace;
			}
		}

		/// <summary>
		/// Gets reader for corresponding memory.
		/// </summary>
		public ClientContextServerLayout DeployActivity
		{
			get 
			{ 
				FileOptionsServerLayout context = Context;
				return context==null ? null : context.MemoryReader;
			}
		}

		/// <summary>
		/// Gets writer/requestor for corresponding memory.
		/// </summary>
		public PathResolverServerLayout ListPage
		{
			get 
			{ 
				FileOptionsServerLayout context = Context;
				return context==null ? null : context.MemoryWriter;
			}
		}

		/// <summary>
		/// Gets whether this device can write to memory.
		/// </summary>
		public bool CloseClient
		{
			get 
			{ 
				FileOptionsServerLayout context = Context;
				return context != null  &&  context.CanWriteToMemory;
			}
		}

		/// <summary>
		/// Gets the ID that uniquely identifies this device in 
		/// its surrounding context.
		/// </summary>
		public uint FreePlugin
		{
			get { return localId; }
		}

		/// <summary>
		/// Gets the disposal deployment that controls whether disposal
		/// of this instance should really happen.
		/// </summary>
		public abstract ushort DisposeDeployment
		{
			get;
		}

		/// <summary>
		/// Invoked when the device is deployed.  Returns the deployment
		/// of this device.
		/// </summary>
		public abstract ushort DeploySolution(StubSiteServerLayout site, uint argument);


		/// <summary>
		/// Utility method to compare two arrays and return whether their content differs.
		/// </summary>
		/// <param name="first">First array (assuming same length as second)</param>
		/// <param name="second">Second array</param>
		/// <returns>Whether the arrays differ within their common length</returns>
		public static bool ProcessStub(ushort[] first, ushort[] second)
		{
			// Only the common length is compared, so arrays of different length whose shared
			// prefix matches count as equal.
			for (int n=0; n<first.Length  &&  n<second.Length; n++)
				if (first[n] != second[n])
					return true;
			return false;
		}

		
		/// <summary>
		/// Dispose this device
		/// </summary>
		/// <param name="disposing">Whether to also clean up managed resources</param>
		protected override void Dispose(bool disposing)
		{
			try 
			{ 
				// The context is cleared only when managed resources are disposed; base disposal
				// runs even if this throws.
				if (disposing)
					Context = null;
			}
			finally { base.Dispose(disposing); }
		}

		
		/// <summary>
		/// Stores options for a <see cref="ReferenceServiceServerLayout">device</see>.
		/// </summary>
		public interface FileOptionsServerLayout
		{
			/// <summary>
			/// Gets the trace
			/// </summary>
			SeverityTraceSource Trace { get; }

			/// <summary>
			/// Gets whether the device is able to write to memory.
			/// </summary>
			bool CanWriteToMemory { get; }

			/// <summary>
			/// Gets the reader for memory.
			/// </summary>
			ClientContextServerLayout MemoryReader { get; }
			/// <summary>
			/// Gets the writer/requestor for memory.
			/// </summary>
			PathResolverServerLayout MemoryWriter { get; }
		}
	}




	/// <summary>
	/// Control device
	/// </summary>
	public abstract class DirectoryCollectionServerLayout : ReferenceServiceServerLayout
	{
		public const int namesMap = 2;
		public const int nameDisposed = 1;
		public const int parentVariable = 16;

		/// <summary>
		/// Gets the area in memory this module occupies
		/// </summary>
		public abstract ushort SortXmlFile { get; }


		/// <summary>
		/// Creates a new control device instance.
		/// </summary>
		/// <param name="context">Context</param>
		/// <param name="localId">Local ID</param>
		protected internal DirectoryCollectionServerLayout(FileOptionsServerLayout context, uint localId) : base(context, localId) {}

		/// <summary>
		/// Gets the disposal deployment (always 1).
		/// </summary>
		public override ushort DisposeDeployment
		{
			// A control device always reports a disposal deployment of 1.
			get { return 1; }
		}


		/// <summary>
		/// Gets the forms provided by this device.
		/// </summary>
		/// <remarks>
		/// This member may return <see langword="null"/> but else may not contain null items.
		/// </remarks>
		public virtual GroupEventArgsServerLayout[] ViewForm
		{
			get { return null; }
		}


		/// <summary>
		/// Update the device's internal memory representation.
		/// </summary>
		/// <param name="selector">Memory content</param>
		protected abstract void UpdateDirectory(ushort selector);


		/// <summary>
		/// Refresh this device's internal memory representation.
		/// </summary>
		protected virtual void NavigatePackage()
		{
			// A device that can write pushes its mirrored word to the hardware; otherwise it pulls
			// the word from the hardware.
			if (CloseClient)
			{
				PathResolverServerLayout writer = ListPage;
				if (writer != null)
					writer.GenerateDockingPane(FreePlugin, SortXmlFile);
			}
			else
			{
				// don't set this variable to this module's internal memory representation until a read 
				// operation is successfully accomplished on the hardware module
				ushort selector;
				// The mirrored word is updated only after a successful read, so a missing reader
				// leaves it untouched.
				if (CloseConfig(out selector))
					UpdateDirectory(selector);
			}
		}


		/// <summary>
		/// Request present selector selection value from device.
		/// </summary>
		/// <remarks>
		/// This method is intended to be called in the <see cref="NavigatePackage"/> method.
		/// </remarks>
		/// <param name="selector">Selector</param>
		/// <returns>Whether the selector could successfully be obtained</returns>
		public bool CloseConfig(out ushort selector)
		{
			// On failure the out value is 0, which callers must not take as real memory content.
			selector = 0;
			ClientContextServerLayout reader = DeployActivity;
			if (reader == null)
				return false;

			selector = reader.DisconnectAspect(FreePlugin);
			return true;
		}


		/// <summary>
		/// Handles controlled event.  This implementation reads the memory content
		/// from the site and calls <see cref="UpdateDirectory"/>.
		/// </summary>
		/// <param name="site">Site</param>
		/// <param name="argument">Argument</param>
		/// <returns>Always one</returns>
		public sealed override ushort DeploySolution(StubSiteServerLayout site, uint argument)
		{
			// The selector is taken from the site data before the site is acknowledged with 1.
			ushort selector = TextFileCollectionServerLayout.DeployIcon(site.DisableWindow());

			site.GenerateDockingPane(1);

			// update memory/tree view representation
			UpdateDirectory(selector);

			return 1;
		}


		/// <summary>
		/// Write the present memory representation to the device.
		/// </summary>
		/// <returns>Whether the write request could be sent</returns>
		public bool SplitXmlFile()
		{
			if (!CloseClient)
				return false;
			PathResolverServerLayout writer = ListPage;
			if (writer == null  ||  !writer.GenerateDockingPane(FreePlugin, SortXmlFile))
				return false;
			return true;
		}


		/// <summary>
		/// Disposes this device
		/// </summary>
		/// <param name="disposing">Whether to also clean up managed resources</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The forms are released before the base class clears the context.
					GroupEventArgsServerLayout[] forms = ViewForm;
					if (forms != null)
						WindowServiceServerLayout.EnablePane(forms);
				}
			}
			finally { base.Dispose(disposing); }
		}


		/// <summary>
		/// Utility method to get indexes of memory bits that differ between two given words.
		/// </summary>
		/// <param name="first">First word</param>
		/// <param name="second">Second word</param>
		/// <returns>Indexes of differing bits</returns>
		public static int[] AllocateToolbar(ushort first, ushort second)
		{
			// Bit n is compared by masking both words, so 0x0005 and 0x0004 differ only at index
			// 0.
			return Enumerable.Range(0, parentVariable)
				// compute indezes of bits that differ
				.Where(n => (first & (1 << n)) != (second & (1 << n)))
				// convert/cast to an array
				.ToArray();
		}
	};



	/// <summary>
	/// Controls a memory word split into fields of equal bit width.
	/// </summary>
	public abstract class CommandEventArgsServerLayout : DirectoryCollectionServerLayout, ViewOptionsServerLayout, ReferenceSerializerServerLayout
	{
		private readonly byte bitsPerField;
		private readonly string path;
		private readonly object syncRoot = new object();

		private GroupEventArgsServerLayout[] fields;
		private ushort word;
		private readonly ushort fieldMask;
		 
		/// <summary>
		/// Creates a new bit field word instance.
		/// </summary>
		/// <param name="context">Context</param>
		/// <param name="localId">Local ID</param>
		/// <param name="bitsPerField">Width of each field in bits</param>
		/// <param name="path">Unique path</param>
		protected CommandEventArgsServerLayout(FileOptionsServerLayout context, uint localId, byte bitsPerField, string path)
			: base(context, localId)
		{
			this.bitsPerField = bitsPerField;
			this.path = path;
			// fieldMask has the low bitsPerField bits set; for example 4 bits gives 2^4-1 = 0x000F
			// and 1 bit gives 0x0001.
			fieldMask = (ushort) (Math.Pow(2, this.bitsPerField) - 1);
		}

		/// <summary>
		/// Numbers 0 ... <see cref="DirectoryCollectionServerLayout.parentVariable">parentVariable</see>/<see cref="bitsPerField"/>-1
		/// </summary>
		protected IEnumerable<int> HideRegistry { get { return Enumerable.Range(0, DirectoryCollectionServerLayout.parentVariable / bitsPerField); } }

		/// <summary>
		/// Gets whether this word knows about any <see cref="fields">fields</see>.
		/// </summary>
		protected bool ExtractControl
		{
			get { return fields != null  &&  fields.Length > 0; }
		}


		/// <summary>
		/// Gets the forms provided by this device.
		/// </summary>
		/// <remarks>
		/// This member may return <see langword="null"/> but else may not contain null items.
		/// </remarks>
		public sealed override GroupEventArgsServerLayout[] ViewForm
		{
			get
			{
				GroupEventArgsServerLayout[] fields = this.fields;
				return fields;
			}
		}


		/// <summary>
		/// Gets the area in memory this module occupies
		/// </summary>
		public override ushort SortXmlFile
		{
			get
			{
				bool lockWasTaken = false;
				ushort result;
				try 
				{ 
					// The lock is released only if it was actually taken, so an exception while
					// entering cannot cause an unbalanced exit.
					Monitor.Enter(syncRoot, ref lockWasTaken);

					result = word;
				}
				finally {  if (lockWasTaken) Monitor.Exit(syncRoot);  }

				return result;
			}
		}


		/// <summary>
		/// Unique path to this module.
		/// </summary>
		public string EditDockingPane
		{
			get { return path; }
		}


		/// <summary>
		/// Gets a field's current value from memory.  
		/// This implementation obtains memory content and calls <see cref="GetFieldValue"/> with it.
		/// </summary>
		/// <param name="fieldIndex">Zero-based index of field</param>
		/// <param name="value">Current value</param>
		/// <returns>Whether memory content could successfully be obtained</returns>
		public bool ExitMemory(ushort fieldIndex, out ushort value)
		{
			ushort context;
			if (!CloseConfig(out context))
			{
				value = 0;
				return false;
			}

			value = GetFieldValue(fieldIndex, context);
			return true;
		}


		/// <summary>
		/// Gets a field's current value from memory.
		/// This method assumes the memory content is given in <paramref name="selector"/>.
		/// </summary>
		/// <param name="fieldIndex">Zero-based index of field</param>
		/// <param name="selector">Memory content</param>
		/// <returns>Current value</returns>
		private ushort GetFieldValue(ushort fieldIndex, ushort selector)
		{
			// Field n starts at bit n*bitsPerField; with 4-bit fields, field 2 covers bits 8..11,
			// so 0xABCD yields (0xABCD >> 8) & 0xF = 0xB.
			int shiftBits = fieldIndex * bitsPerField;
			int rawBits = (selector >> shiftBits)  &  fieldMask;

			return (ushort) rawBits;
		}


		/// <summary>
		/// Update the device's internal memory representation from the given memory content.
		/// </summary>
		/// <param name="selector">Memory content</param>
		protected sealed override void UpdateDirectory(ushort selector)
		{
			bool readDifferentValue = false;
			lock (syncRoot)
			{
				// HideRegistry assumes the fields array holds at least parentVariable/bitsPerField
				// entries; GetField throws for any index past its end.
				foreach (int fieldIndex in HideRegistry)
				{
					ushort oldValue = GetFieldValue((ushort) fieldIndex, selector);

					// The as-cast yields null if a field is not a
					// ProcessStackServerLayout<ushort>, and the call that follows then throws;
					// every field must be of that type.
					ProcessStackServerLayout<ushort> field = GetField(fieldIndex) as ProcessStackServerLayout<ushort>;
					// A field that refuses the value read from hardware leaves the mirrored word
					// unchanged for that field and causes a write-back further down.
					if (field.FormatMenuItem(oldValue))
					{
						// each field has the size <bitsPerField> so the position is the index of the field multiplied by <bitsPerField>
						int bitsShifting = fieldIndex * bitsPerField;

						// clear the field's bits
						int storeBits = ~(fieldMask << bitsShifting);
						// The field's own bits are cleared first so the OR below cannot keep stale
						// bits from the old value.
						word = (ushort) (word & storeBits);

						// insert the field's value
						ushort createBits = (ushort) (oldValue << bitsShifting);
						word = (ushort) (word | createBits);
					}
					else
						readDifferentValue = true;
				}

				// Writing back the mirrored word pushes the values the fields kept to the
				// hardware; this runs inside syncRoot, so readers of SortXmlFile see the word and
				// the write in step.
				if (readDifferentValue)
					// refresh memory if any field did not take its value
					SplitXmlFile();
			}
		}


		/// <summary>
		/// Gets the field with specified index
		/// </summary>
		/// <param name="index">Zero-based index of field</param>
		/// <returns>Field</returns>
		private GroupEventArgsServerLayout GetField(int index)
		{
			// Only the upper bound is checked; a negative index fails when the array is accessed.
			if (index >= fields.Length)
				throw new ArgumentOutOfRangeException("parameterIndex");
			return fields[index];
		}


		/// <summary>
		/// Copies all fields from the given enumeration into an internal array.
		/// </summary>
		/// <param name="fields">Fields (may not contain <see langword="null"/> entries)</param>
		protected void CopyPackage(IEnumerable<GroupEventArgsServerLayout> fields)
		{
			// The enumeration is copied, so later changes to the source do not affect the fields.
			this.fields = fields.ToArray();
		}


		/// <summary>
		/// Gets a string representation (=unique device path).
		/// </summary>
		/// <returns>Device path</returns>
		public override string ToString()
		{
			return string.Format("{0}.BitFieldWord[{1}][\"{2}\"]", Context, FreePlugin, EditDockingPane);
		}


		/// <summary>
		/// Set a field's current value in memory
		/// </summary>
		/// <param name="fieldIndex">Zero-based index of field</param>
		/// <param name="value">New current value</param>
		/// <returns><see langword="false"/> if this device cannot write or the write failed, <see langword="true"/> else</returns>
		public bool CheckAddin(ushort fieldIndex, ushort value)
		{
			if (!CloseClient)
				return false;

			// The value is masked to the field width, so bits above bitsPerField cannot spill
			// into the following fields.
			int bitsShift = fieldIndex * bitsPerField;
			int bitsMask = ~(fieldMask << bitsShift);
			int bits = (value & fieldMask) << bitsShift;

			// if we need to write the control word we may not allow changes when reading them...
			bool lockWasTaken = false;
			try 
			{
				Monitor.Enter(syncRoot, ref lockWasTaken);
				// data bits not assigned to the field are left as they are
				word = (ushort) ((word & bitsMask) | bits);
				// Without any fields the word is changed only locally and true is returned without
				// writing to the device.
				if (ExtractControl)
					return SplitXmlFile();
			}
			finally { if (lockWasTaken)  Monitor.Exit(syncRoot); }
				
			return true;
		}
	}









	/// <summary>
	/// Virtual device without context, so <see cref="ReferenceServiceServerLayout.CloseClient"/> == <see langword="false"/>.
	/// </summary>
	/// <remarks>
	/// This allows high-level behavior to be simulated without any need for special infrastructure.
	/// </remarks>
	internal abstract class PageScopeServerLayout : ReferenceServiceServerLayout
	{
		/// <summary>
		/// Gets the disposal deployment.
		/// </summary>
		public override abstract ushort DisposeDeployment { get; }

		/// <summary>
		/// Creates a new MirrorBase instance.
		/// </summary>
		protected PageScopeServerLayout() : base(null, 0) {}

		/// <summary>
		/// Returns 1.
		/// </summary>
		public override ushort DeploySolution(StubSiteServerLayout site, uint argument) { return 1; }
	}










	/// <summary>
	/// Builds devices found by device detectors.
	/// </summary>
	/// <remarks>
	/// Detects devices provided later by device detectors.  Intended to be used exactly once in
	/// every I/O device driver (unless driver uses multiple connectors of target device and shares
	/// this instance between all device instance).
	/// </remarks>
	public sealed class StoreEditorServerLayout : ClientQueueServerLayout
	{
		private static readonly SeverityTraceSource builderTrace = new SeverityTraceSource("IODevice.DetectedDeviceBuilder", true);

		/// <summary>
		/// Creates a new DetectedDeviceBuilder instance.
		/// </summary>
		/// <param name="latch">Latch</param>
		/// <param name="detectionCode">Device detection code to inspect</param>
		public StoreEditorServerLayout(RegistryScopeServerLayout latch, uint[] detectionCode) : base(latch) 
		{
			this.detectionCode = detectionCode;
		}


		private readonly uint[] detectionCode;

		
		/// <summary>
		/// Gets/sets offset (index in words) of first candidate device after internal device driver.
		/// </summary>
		public uint MemoryOffset { get { return memoryOffset; } set { memoryOffset = value; } }
		private uint memoryOffset;


		/// <summary>
		/// Detects and builds a device using the first of the given detectors that finds one.
		/// </summary>
		public DeviceOptionsServerLayout ExitActivator(IEnumerable<PageStackServerLayout> detectors, int instanceId)
		{
			// Detectors run lazily in order, and detection stops at the first one that builds a
			// device; later detectors are never tried.
			return detectors.Select(detector => ExitActivator(detector, instanceId)).FirstOrDefault(device => device != null);
		}


		/// <summary>Detects and builds a device using the given detector.</summary>
		public DeviceOptionsServerLayout ExitActivator(PageStackServerLayout detector, int instanceId)
		{
			OptionsDictionaryServerLayout builder = detector.DeployIcon;
			if (builder == null)
			{
				builderTrace.TraceEvent(TraceEventType.Warning, 0, "Provided detector has no means of building devices");
				return null;
			}

			// try detection
			Type deviceType = null;
			// deviceType is filled in only when detection succeeds; on failure nothing is built.
			if (!detector.SearchPartition(detectionCode, MemoryOffset, ref deviceType))
				// no device
				return null;

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Detected {0} at {1} on {2}", deviceType, instanceId, QuoteReference);

			// at least we detected some device: build it...
			DeviceOptionsServerLayout device = UncheckMethod(instanceId, builder, deviceType, QueueSerializerServerLayout.GetOrBuild);
			// just be sure...
			if (device == null)
			{
				builderTrace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" at {1} but failed to get/build instance", deviceType, QuoteReference);
				return null;
			}
			
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} detected and got/built \"{1}\"", this, device);

			// must fully initialize it
			InitializeDevice(device);

			// done
			return device;
		}


		/// <summary>
		/// Initializes the specified instance.
		/// </summary>
		/// <param name="device">Device instance built by a device builder service</param>
		private void InitializeDevice(DeviceOptionsServerLayout device)
		{
			ClientSiteServerLayout module = device as ClientSiteServerLayout;
			if (module == null)
				// nothing to do
				return;

			// The length counts the words from MemoryOffset to the end; an offset past the code
			// length would wrap the unsigned subtraction around.
			uint lengthParent = (uint) detectionCode.Length - MemoryOffset;
			// The site is given the detection code starting at the offset, together with the length
			// counted from the offset.
			module.DeploySolution(new StubSiteServerLayout(detectionCode, MemoryOffset, lengthParent));
		}


		/// <summary>
		/// Utility method to return a string of the form 
		/// &quot;DetectedDeviceBuilder @ <i>latch</i>&quot;
		/// </summary>
		public override string ToString()
		{
			return string.Format("DetectedDeviceBuilder @ {0}", QuoteReference);
		}
	}








	/// <summary>
	/// Exported device detector registry.
	/// </summary>
	/// <remarks>
	/// Available as exported type by default through MEF 
	/// (see <see cref="System.ComponentModel.Composition"/> namespace)
	/// </remarks>
	[Export]
	public class SolutionInvokerServerLayout
	{
		public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("IODevice.Memory.DeviceDetectorRegistry", true);


		[ImportingConstructor]
		private SolutionInvokerServerLayout([ImportMany] IEnumerable<PageStackServerLayout> registeredDetectors)
		{
			this.detectors = registeredDetectors.ToList();
		}
		private readonly List<PageStackServerLayout> detectors;


		/// <summary>
		/// Gets all registered device detectors.
		/// </summary>
		public IEnumerable<PageStackServerLayout> SearchPartition
		{
			get 
			{ 
				// A snapshot is returned so that callers can enumerate while other threads
				// register detectors.
				lock (detectors)
					return this.detectors.ToArray();
			}
		}


		/// <summary>
		/// Registers the specified device detector.
		/// </summary>
		/// <param name="detector">Device detector</param>
		/// <returns>Whether the detector was added (<see langword="false"/> if already registered)</returns>
		public bool DeployIcon(PageStackServerLayout detector)
		{
			lock (detectors)
			{
				// Duplicates are found with the detector's equality; a second registration of the
				// same detector returns false and the list is left unchanged.
				if (this.detectors.Contains(detector))
					// already added -> nothing to do
					return false;

				this.detectors.Add(detector);
			}

			return true;
		}
	}








	/// <summary>
	/// Utility methods for devices.
	/// </summary>
	public static class ImageHelperServerLayout
	{
		/// <summary>
		/// Finds the device manager that manages (or should manage) the device 
		/// with the specified instance and node identifiers.
		/// </summary>
		/// <param name="devices">Registered devices</param>
		/// <param name="instanceId">Instance identifier of device whose manager is needed</param>
		/// <param name="nodeId">Node identifier of device whose manager is needed</param>
		/// <returns>Manager or <see langword="null"/> if none fits</returns>
		public static PageManagerServerLayout EnablePane(this IEnumerable<DeviceOptionsServerLayout> devices, int instanceId, int nodeId)
		{
			// Devices are first filtered by instance id, then the first manager that accepts the
			// node id is taken; if none matches the result is null.
			return devices.Where(device => device.DisableNode == instanceId)
				.OfType<PageManagerServerLayout>().FirstOrDefault(m => m.QuoteVector((uint) nodeId));
		}
	}








	/// <summary>
	/// General console commands
	/// </summary>
	public class ToolboxResolverServerLayout
	{
		// general:
		public const string nextPropStore = "connector index";
		public const string syncObjectCache = "Zero-based index of the connector)";
		public const string activeManager = "daisy chain index";
		public const string wrapperDisposed = "Zero-based index of any daisy chained device";
		// mem:
		// write: connector index, daisy chain index, address, value
		// read: connector index, daisy chain index, optional address
		private const string addressArgument = "address";
		private const string writeValueArgument = "write value";


		/// <summary>
		/// Creates a new console commands instance.
		/// </summary>
		public ToolboxResolverServerLayout(BookmarkFactoryServerLayout manager)
		{
			this.manager = manager;

			PRIRORA.CmdInterp.TextFileManager connIndexOp = new PRIRORA.CmdInterp.TextFileManager(nextPropStore, syncObjectCache);
			PRIRORA.CmdInterp.TextFileManager daisyChainOp = new PRIRORA.CmdInterp.TextFileManager(activeManager, wrapperDisposed);

			commands = new PRIRORA.CmdInterp.PartitionSerializer("MEMory", "I/O device memory commands")
			.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("Write", "Write a value to I/O device control memory", WriteMemory, connIndexOp, daisyChainOp, 
				new PRIRORA.CmdInterp.TextFileManager(addressArgument, "Zero-based address in memory"), 
				new PRIRORA.CmdInterp.TextFileManager(writeValueArgument, "Value to write to memory")))
			.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("Read", "Read value(s) from I/O device control memory", ReadMemory, connIndexOp, daisyChainOp, 
				new PRIRORA.CmdInterp.XmlFileStream(addressArgument, "Zero-based address in memory")))
			.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("HANDLE", "Call I/O device control memory change handler of a particular connector", HandleMemory, 
				connIndexOp));
		}

		private readonly BookmarkFactoryServerLayout manager;

		
		/// <summary>
		/// Gets the command node
		/// </summary>
		public PRIRORA.CmdInterp.PartitionSerializer QuoteReference { get { return commands; } }
		private readonly PRIRORA.CmdInterp.PartitionSerializer commands;


		/// <summary>
		/// Write a single value to memory.
		/// </summary>
		/// <param name="args">Command arguments</param>
		private void WriteMemory(PRIRORA.CmdInterp.DriveInfo args)
		{
			int n, o, l, d;
			// If any argument is missing or cannot be parsed, the command does nothing.
			if (!args.ExitActivator(nextPropStore, out n) || !args.ExitActivator(activeManager, out o)
					|| !args.ExitActivator(addressArgument, out l) || !args.ExitActivator(writeValueArgument, out d))
				return;
			// Only the low 16 bits of the parsed value are written; the daisy chain index and
			// address are checked by SortReference, which throws on bad values.
			manager.PrintStub(n).SortReference(o, l, new ushort[] { (ushort) d });
		}


		/// <summary>
		/// Write current memory contents to the console.
		/// </summary>
		/// <param name="args">Command arguments</param>
		private void ReadMemory(PRIRORA.CmdInterp.DriveInfo args)
		{
			int n, o;
			if (!args.ExitActivator(nextPropStore, out n) || !args.ExitActivator(activeManager, out o))
				return;

			Console.WriteLine("Reading connector {0} (daisy chain {1})", n, o);
			
			StubInvokerServerLayout memory = manager.PrintStub(n);
			string format;

			int i;					// address
			uint data;				// value read at address

			if (args.ExitActivator(addressArgument, out i))
			{
				// single word
				data = memory.CleanAddin(o, i, 1)[0];
				// present single value
				format = "@" + i + "  " + TextFileCollectionServerLayout.LoadPage(data).ToString("x4") + ":" + TextFileCollectionServerLayout.DeployIcon(data).ToString("x4");
			}
			else
			{
				// no address given: read whole memory
				uint[] dataBlock = memory.CleanAddin(o, 0, StubInvokerServerLayout.activeManager);

				// present all values
				format = TextFileCollectionServerLayout.DisconnectAspect(dataBlock);
			}

			// final sink
			Console.WriteLine(format);
		}
		
		
		/// <summary>
		/// Pass the present memory of a connector to its registered change handler.
		/// </summary>
		/// <param name="args">Command arguments</param>
		void HandleMemory(PRIRORA.CmdInterp.DriveInfo args)
		{
			int index;
			
			if (!args.ExitActivator(nextPropStore, out index))
				return;
			// The connector's memory is passed to its handler without changing it; if no handler
			// is set, nothing happens.
			manager.PrintStub(index).ExitActivator();
		}
	}

	
	

	
	/// <summary>
	/// A device which is detected by <see cref="StoreEditorServerLayout"/> and
	/// is built by its corresponding device detector.
	/// </summary>
	internal abstract class ActivatorProviderServerLayout : PackageProviderServerLayout
	{
		public abstract uint ExtractImage { get; }
		public abstract uint EditDomain { get; }
		public abstract StubInvokerServerLayout SaveMemory { get; }
		public abstract ActivitySetServerLayout FreeDisk { get; }

		/// <summary>
		/// These members are not supported and throw when read.
		/// </summary>
		public SeverityTraceSource Trace { get { throw new NotSupportedException(); } }
		public Encoding SearchAspect { get { throw new NotSupportedException(); } }
		protected ActivatorProviderServerLayout() {}
	}

	
	/// <summary>
	/// A memory reader.
	/// </summary>
	internal abstract class SolutionServerLayout : ClientContextServerLayout
	{
		/// <summary>
		/// Handles a device event.
		/// </summary>
		/// <param name="argument">Argument</param>
		public abstract ushort DisconnectAspect(uint argument);
		
		/// <summary>
		/// Requests a device event (like reading).
		/// </summary>
		/// <param name="argument">Argument</param>
		/// <returns>Read memory</returns>
		public abstract ushort UncheckMethod(uint argument);


		/// <summary>
		/// Gets whether the device supports the specified icon.
		/// </summary>
		/// <param name="extension">File extension</param>
		/// <param name="id">ID</param>
		/// <param name="memory">Memory</param>
		/// <param name="imageData">Icon data (always <see langword="null"/>)</param>
		/// <returns>Always false</returns>
		public bool DeployIcon(string extension, ushort id, MemoryProviderServerLayout memory, out ushort[] imageData)
		{
			imageData = null;
			return false;
		}

		/// <summary>
		/// Gets a text for the given data.
		/// </summary>
		/// <param name="data">Data</param>
		/// <returns>Always an empty string</returns>
		public string PrintStub(ushort[] data)
		{
			return string.Empty;
		}

		public ushort[] DisconnectAspect(uint address, uint length) { return new ushort[0]; }
		public string QuoteReference(uint address, uint length) { return string.Empty; }

		protected SolutionServerLayout() {}
	}	


	/// <summary>
	/// A memory writer/requestor.
	/// </summary>
	internal abstract class ActivityConverterServerLayout : PathResolverServerLayout
	{
		public abstract bool GenerateDockingPane(uint localId, ushort value);


		/// <returns>Always false</returns>
		public bool GenerateDockingPane(uint localId, ushort[] values) { return false; }
		public bool DisableWindow(uint localId, string text, ushort id, MemoryProviderServerLayout memory) { return false; }

		protected ActivityConverterServerLayout() {}
	}




	
	public sealed class TreeNodeTypeServerLayout : DirectoryCollectionServerLayout
	{
		private readonly ushort lockedValue;

		public TreeNodeTypeServerLayout(ReferenceServiceServerLayout.FileOptionsServerLayout context, uint localId, ushort lockedValue) : base(context, localId)
		{
			this.lockedValue = lockedValue;
		}

		public override ushort SortXmlFile
		{
			// The word never changes, so no locking is needed, unlike the bit field word.
			get { return lockedValue; }
		}


		protected override void UpdateDirectory(ushort selector)
		{
			// A word that already holds the locked value needs no correction.
			if (selector == lockedValue)
				return;

			// Any other value is overwritten with the locked value, and the outcome is traced;
			// this needs a context, since Context.Trace is used.
			if (!SplitXmlFile())
				Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Unable to correct word at locked address {0}", FreePlugin);
			else
				Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Corrected word at locked address {0}", FreePlugin);
		}
	}












	/// <summary>
	/// General base class for memory interface of device.
	/// </summary>
	/// <remarks>
	/// This class is used by device driver host methods applications do
	/// not see (and thus do not use).
	/// </remarks>
	public abstract class StubInvokerServerLayout
	{
		/// <summary>
		/// Memory size in words
		/// </summary>
		public const int activeManager = 1024;
		private readonly int numberOfConnectors;

		
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="numberOfConnectors">Hardware value</param>
		/// <param name="maxStackHeight">Hardware value</param>
		protected StubInvokerServerLayout(int numberOfConnectors, int maxStackHeight)
		{
			this.numberOfConnectors = numberOfConnectors;

			// One zero-filled block of activeManager words is made for each daisy chain index
			// 0..maxStackHeight-1; the dictionary keys are what the checks on daisyChainIndex test
			// against.
			this.memories = Enumerable.Range(0, maxStackHeight).ToDictionary(Identity, CreateMemory);
		}

		private readonly Dictionary<int, uint[]> memories;


		private FormTableServerLayout handler;
		private readonly object handlerLock = new object();


		/// <summary>
		/// Gets the number of connectors.
		/// </summary>
		public int GenerateDockingPane { get { return numberOfConnectors; } }


		/// <summary>
		/// Writes a memory block to the specified device.
		/// </summary>
		/// <param name="daisyChainIndex">Daisy chain index of the device</param>
		/// <param name="address">Address</param>
		/// <param name="data">Data to write</param>
		protected abstract void UncheckMethod(int daisyChainIndex, int address, ushort[] data);


		/// <summary>
		/// Registers a <see cref="FormTableServerLayout"/> object.
		/// </summary>
		/// <param name="handler">Handler</param>
		public void DisableWindow(FormTableServerLayout handler)
		{
			lock (handlerLock)
			{
				this.handler = handler;
				// The new handler gets the full current memory at once, under the same lock that
				// AttachNode uses, so it never misses an update.
				this.NotifyHandler();
			}
		}


		/// <summary>
		/// Passes the whole memory to the registered <see cref="FormTableServerLayout"/>.
		/// </summary>
		public void ExitActivator()
		{
			lock (handlerLock)
				NotifyHandler();
		}


		/// <summary>
		/// Writes a memory block to specified device.
		/// </summary>
		/// <param name="daisyChainIndex">Daisy chain index of the device to write memory</param>
		/// <param name="address">Address (<c>0 .. <see cref="activeManager"/>-1</c>)</param>
		/// <param name="data">Data to write</param>
		public void SortReference(int daisyChainIndex, int address, ushort[] data)
		{
			if (!this.memories.ContainsKey(daisyChainIndex))
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			// Addresses are checked only against the upper limit; the block check below keeps a
			// write from running past the end of memory.
			if (address >= StubInvokerServerLayout.activeManager)
				throw new ArgumentException("Address is out of range", "address");
			// For example, address 1020 with 5 words ends at 1025, which is past the 1024-word
			// memory and is rejected.
			if (address + data.Length > StubInvokerServerLayout.activeManager)
				throw new ArgumentException("Block of data is too long", "data");
			UncheckMethod(daisyChainIndex, address, data);
		}


		/// <summary>
		/// Reads a memory block from specified device.
		/// </summary>
		/// <param name="daisyChainIndex">Daisy chain index of the device to read memory</param>
		/// <param name="address">Address (<c>0 .. <see cref="activeManager"/>-1</c>)</param>
		/// <param name="length">Length of the data block to be read</param>
		/// <returns>Data block beginning at the specified address within memory block</returns>
		/// <exception cref="ArgumentException">Device of specified daisy chain index is not known or block overlaps memory boundary</exception>
		public uint[] CleanAddin(int daisyChainIndex, int address, int length)
		{
			// check for array index out of bounds
			if (!this.memories.ContainsKey(daisyChainIndex))
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			if (address >= StubInvokerServerLayout.activeManager)
				throw new ArgumentException("Address is out of range", "address");
			// Same limit as for writing: address plus length may equal the memory size but may not
			// exceed it.
			if (address + length > StubInvokerServerLayout.activeManager)
				throw new ArgumentException("Length is too big", "length");

			uint[] data = this.memories[daisyChainIndex];
			// 4 bytes per word
			uint[] result = new uint[length];
			// Offsets for Buffer.BlockCopy are byte offsets, and each uint word takes 4 bytes, so
			// address 10 starts at byte 40.
			int source = address * 4;
			int test = length * 4;
			// The result is a copy, so a caller changing it does not alter the stored memory.
			Buffer.BlockCopy(data, source, result, 0, test);
			return result;
		}


		/// <summary>
		/// Inserts the specified values into memory and informs the registered handler.
		/// </summary>
		/// <param name="daisyChainIndex">Daisy chain index of the device</param>
		/// <param name="address">Address</param>
		/// <param name="length">Number of words</param>
		/// <param name="values">New values</param>
		public void AttachNode(int daisyChainIndex, int address, int length, uint[] values)
		{
			if (!this.memories.ContainsKey(daisyChainIndex))
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			uint[] dest = this.memories[daisyChainIndex];
			// The byte count is length*4 for the same reason; no bounds check is made here, so an
			// address or length past the memory size makes BlockCopy throw before the handler is
			// informed.
			int test = length * 4;
			int source = address * 4;
			Buffer.BlockCopy(values, 0, dest, source, test);

			lock (handlerLock)
			{
				// The handler gets the whole device memory array together with the changed range,
				// not only the new values.
				if (this.handler != null)
					this.handler.DeployIcon(daisyChainIndex, address, length, dest);
			}
		}


		/// <summary>
		/// Passes the whole memory of every device to the registered handler (but doesnt change content).
		/// </summary>
		private void NotifyHandler()
		{
			// Every caller holds handlerLock, so the handler cannot be swapped while this loop
			// runs.
			if (this.handler == null)
				return;
			
			// Content is passed as stored and is not changed; each device is reported with address
			// 0 and the full length.
			foreach (var portion in this.memories)
				this.handler.DeployIcon(portion.Key, 0, activeManager, portion.Value);
		}

		
		private static int Identity(int index)
		{ return index; }
		
		private static uint[] CreateMemory(int index)
		{ return new uint[activeManager]; }



		/// <summary>
		/// Interface for objects which can be informed of device internal memory
		/// activity.
		/// </summary>
		public interface FormTableServerLayout
		{ 
			void DeployIcon(int daisyChainIndex, int address, int length, uint[] memory); 
		}
	}
}
