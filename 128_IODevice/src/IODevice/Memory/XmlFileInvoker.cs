using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   Builds the devices detected in a block of device memory.
	/// </summary>
	public sealed class XmlFileInvoker : PluginSite
	{
		private readonly uint[] memory;
		private uint memoryOffset;

		/// <summary>
		///   Initializes a new instance of the <see cref="XmlFileInvoker" /> class.
		/// </summary>
		/// <param name="manager"> The manager. </param>
		/// <param name="window"> The window. </param>
		public XmlFileInvoker(TreeNodeDictionary manager, uint[] window)
			: base(manager)
		{
			memory = window;
		}

		/// <summary>
		///   Gets or sets the offset in memory where detection takes place
		/// </summary>
		public uint MemoryOffset
		{
			get { return memoryOffset; }
			set { memoryOffset = value; }
		}

		/// <summary>
		///   Shows the device.
		/// </summary>
		/// <param name="detectors"> The detectors. </param>
		/// <param name="connector"> The connector. </param>
		/// <returns> </returns>
		public ResourceType ShowDevice(IEnumerable<AssemblySerializer> detectors, int connector)
		{
			// Detectors are tried in order and evaluation stops at the first one that builds a
			// device; the result is null if none do.
			ResourceType container = detectors.Select(detector => ShowDevice(detector, connector)).FirstOrDefault(built => built != null);
			return container;
		}

		/// <summary>
		///   Shows the device.
		/// </summary>
		/// <param name="detector"> The detector. </param>
		/// <param name="connector"> The connector. </param>
		/// <returns> </returns>
		public ResourceType ShowDevice(AssemblySerializer detector, int connector)
		{
			// A detector without a build delegate is skipped with a warning instead of failing the
			// search.
			ConnectionService openDelegate = detector.PublishClient;
			if (openDelegate == null)
			{
				_Trace.TraceEvent(TraceEventType.Warning, 0, "Provided detector has no means of building devices");
				return null;
			}

			Type deviceType = null;
			// The detector fills in the device type only when it recognises the memory at
			// MemoryOffset.
			if (!detector.ReduceSelection(memory, MemoryOffset, ref deviceType))
			{
				return null;
			}

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Detected {0} at {1} on {2}", deviceType, connector, UncheckAction);

			// A null result means the type was recognised but no instance could be obtained.
			ResourceType result = ExitXmlFile(connector, openDelegate, deviceType, OutlineDictionary.Open2);
			if (result == null)
			{
				_Trace.TraceEvent(
					TraceEventType.Information, 0,
					"Detected \"{0}\" at {1} but failed to get/build instance",
					deviceType,
					UncheckAction);
				return null;
			}
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} detected and got/built \"{1}\"", this, result);

			// Only built devices get the memory dump loaded into them.
			StoreDevice(result);
			return result;
		}

		/// <summary>
		///   Stores the device container in memory.
		/// </summary>
		/// <param name="container"> The container. </param>
		private void StoreDevice(ResourceType container)
		{
			// Devices that are not ProjectContext do not take memory, so they are returned without
			// loading.
			var deviceContainer = container as ProjectContext;
			if (deviceContainer == null)
			{
				return;
			}

			// The window starts at MemoryOffset and runs to the end of memory; an offset larger
			// than the array wraps around because the arithmetic is unsigned.
			uint containerLength = ((uint)memory.Length) - MemoryOffset;
			deviceContainer.EditClient(new PageLoader(memory, MemoryOffset, containerLength));
		}

		#region ToString implementation

		/// <summary>
		///   Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns> A <see cref="System.String" /> that represents this instance. </returns>
		public override string ToString()
		{
			return string.Format("DetectedDeviceBuilder @ {0}", UncheckAction);
		}

		#endregion

		private static readonly SeverityTraceSource _Trace = new SeverityTraceSource("IODevice.DetectedDeviceBuilder", true);
	}
}
