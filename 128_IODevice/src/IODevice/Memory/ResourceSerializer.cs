using System;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Provides access to details of the referenced game memory.
	/// </summary>
	public interface ResourceSerializer
	{
		/// <summary>
		/// <para>Gets the object covering all diagnostic logging.</para>
		/// </summary>
		/// <seealso cref="OrderConfig" />
		/// <seealso cref="SaveImage" />
		SeverityTraceSource Trace {
			get;
		}
		/// <summary>
		/// <para>Gets the encoding between the game memory data and Unicode characters.</para>
		/// </summary>
		Encoding DisconnectToolbar {
			get;
		}
		/// <summary>
		/// <para>Size of the memory block accessible by any <see cref="BookmarkTable"/> instance.</para>
		/// </summary>
		UInt32 EditComponent {
			get;
		}
		/// <summary>
		/// <para>Start of the memory block accessible by all <see cref="BookmarkTable"/> instances.</para>
		/// </summary>
		UInt32 IncreaseAssistant {
			get;
		}
		/// <summary>
		/// <para>Gets the object that should be used to read and write the game memory.</para>
		/// </summary>
		NodeService SaveImage {
			get;
		}
		/// <summary>
		/// When null, reads and writes use memory index 0.
		/// </summary>
		DiskLoader OrderConfig { get; }
	}
}
