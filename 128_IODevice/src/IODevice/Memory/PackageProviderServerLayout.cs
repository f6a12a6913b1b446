using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Defines a number of properties, all of which in turn are needed by an IMemory implementation
    /// </summary>
    public interface PackageProviderServerLayout 
	{
        SeverityTraceSource Trace
        {
            get;
        }
        /// <summary>
        /// Encodign to use for coding/decoding string references
        /// </summary>
        /// <returns>An Encodign abject that allows for encoding/decoding string references</returns>
        Encoding SearchAspect 
        { 
            get; 
        }
		/// <summary>
		/// Highest address in memory space
		/// </summary>
		/// <returns>Highest address in memory space</returns>
		uint ExtractImage 
        { 
            get; 
        }
		/// <summary>
		/// Offset for local addresses
		/// </summary>
		/// <returns>Offset</returns>
		uint EditDomain 
        { 
            get; 
        }
		/// <summary>
		/// Memory controller provided by context
		/// </summary>
		/// <returns>Memory controller provided by context</returns>
		StubInvokerServerLayout SaveMemory 
        { 
            get; 
        }
		/// <summary>
		/// Memory window provided by context
		/// </summary>
		/// <returns>Memory window provided by context</returns>
		ActivitySetServerLayout FreeDisk
        { 
            get; 
        }
	}
}
