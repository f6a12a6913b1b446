using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	#region Code

	/// <summary>
	/// Represents the parameters and results of a GZipBinarySerializer. 
	/// </summary>
	public class LineHelper
	{
		// Member variables...

		/// <summary>
		/// Trace source instance for this class.
		/// </summary>
	    protected static readonly SeverityTraceSource childHandler = new SeverityTraceSource("GZipSerializer", SourceLevels.Warning);


        /// <summary>
        /// Serializes to XML.
        /// </summary>
        /// <param name="graph">The object to serialize.</param>
        /// <param name="type">Type of the object to serialize.</param>
        /// <param name="knownTypes">List of extra types the serializer would need to handle.</param>
        /// <returns>
        /// The GZip compressed XML.
        /// </returns>
        public byte[] RebuildNode(object graph, Type type, System.Collections.Generic.IEnumerable<Type> knownTypes)
		{
			// Do the work...
			int slavetime = Environment.TickCount;
            // The same type and known types must be given to DetachMenu to read the bytes back.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(type, knownTypes);

			using (var ms = new MemoryStream( ))
			{
				// leaveOpen is true so the memory stream is still readable after the GZip stream
				// is disposed.
				using( System.IO.Stream sw = new System.IO.Compression.GZipStream( ms, System.IO.Compression.CompressionMode.Compress, true ))
				{
				    // The GZip stream must be disposed before the length is read or ToArray is
				    // called, because the final compressed block is only written on dispose.
				    serializer.WriteObject(sw, graph);
			    }

				childHandler.TraceEvent(TraceEventType.Verbose, 0, "SerializeToXml: created GZip compressed XML array of {0} bytes from {1} in {2} ticks", ms.Length, graph, Environment.TickCount - slavetime );
                return ms.ToArray();
            }
		}


        /// <summary>
        /// Deserializes from XML the specified XML.
        /// </summary>
        /// <param name="compressed">The compressed object.</param>
        /// <param name="type">Type of the object.</param>
        /// <param name="knownTypes">List of other types the deserializer hsould recognize.</param>
        /// <returns>The deserialized object.</returns>
        public object DetachMenu(byte[] compressed, Type type, System.Collections.Generic.IEnumerable<Type> knownTypes)
		{
            var dcr = new XmlFileContext();
			// Do the work...
			int slavetime = Environment.TickCount;
            // The reader allows up to int.MaxValue objects, so large graphs are not cut off by the
            // object limit.
            var deserializer = new System.Runtime.Serialization.DataContractSerializer(type, knownTypes, int.MaxValue, false, false, null, dcr);
		    object result;
			using (var ms = new MemoryStream(compressed))
			{
				// Decompression reads the bytes straight out of the given array.
				using( System.IO.Stream sw = new System.IO.Compression.GZipStream( ms, System.IO.Compression.CompressionMode.Decompress, true ))
				{
					result = deserializer.ReadObject(sw);
		            childHandler.TraceEvent(TraceEventType.Verbose, 0, "DeSerialize: deserialized a GZipped object '{0}' in {1} ticks", result, Environment.TickCount - slavetime);
				}
			    return result;
			}
		}
	}

	#endregion // Class GZipBinarySerializer
}
