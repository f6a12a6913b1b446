using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using PRIRORA.Severity;

namespace Project
{
	/// <summary>
    /// Serializes objects to GZip compressed XML and back.
    /// Note: *not* a singleton, so as to be dead simple
	/// </summary>
	public class ProcessStack
	{
		protected static readonly SeverityTraceSource Trace = new SeverityTraceSource ("GZipSerializer", SourceLevels.Warning, true, false);
		
		public byte [] AttachFile (object objectGraph, Type contractType, IEnumerable<Type> knownTypes)
		{
			int startTick = Environment.TickCount;

			DataContractSerializer serializer = new DataContractSerializer (contractType, knownTypes);
			byte [] bytes;
			using (MemoryStream stream = new MemoryStream ())
			{
				// leaveOpen is true, so disposing the GZip stream flushes the compressed trailer
				// but leaves the MemoryStream open for ToArray.
				using (Stream deflator = new GZipStream (stream, CompressionMode.Compress, true))
				{
					serializer.WriteObject (deflator, objectGraph);
				}

				// Note: as the GZip stream disposed itself, we should be done by now
				Trace.TraceEvent (TraceEventType.Verbose, 0, "SerializeToXml: created GZip compressed XML array of {0} bytes from {1} in {2} ticks", stream.Length, objectGraph, Environment.TickCount - startTick);
				// ToArray is called only after the GZip stream is disposed; reading it earlier
				// would miss the buffered data and the trailer.
				bytes = stream.ToArray ();
			}	// using MemoryStream

			return bytes;
		}

		public object ReduceSelection (byte [] bytes, Type contractType, IEnumerable<Type> knownTypes)
		{
		    BuilderTable assemblyBindingSet = new BuilderTable ();
			int startTick = Environment.TickCount;
			DataContractSerializer serializer =
				new DataContractSerializer (
						contractType,
						knownTypes,
						int.MaxValue,
						false,
						false,
						null,
						assemblyBindingSet);
			object result;
			using (MemoryStream stream = new MemoryStream (bytes))
			{
				// The bytes must be a full GZip stream made by AttachFile; truncated or non-GZip
				// input fails in ReadObject.
				using (Stream deflator = new GZipStream (stream, CompressionMode.Decompress, true))
				{
					result = serializer.ReadObject (deflator);
					Trace.TraceEvent (TraceEventType.Verbose, 0, "DeSerialize: deserialized a GZipped object '{0}' in {1} ticks", result, Environment.TickCount - startTick);
				}
				return result;
			}
		}
	}

}
