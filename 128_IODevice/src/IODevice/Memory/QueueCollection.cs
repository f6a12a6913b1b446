/*
 * Keeps a lock-guarded list of detectors. PublishClient adds one only if Contains finds no equal
 * entry and returns false on duplicates. ReduceSelection returns an array copy, so callers can
 * enumerate it while others register.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
	public class QueueCollection
	{
		public static readonly SeverityTraceSource queryID = new SeverityTraceSource("IODevice.Memory.DeviceDetectorRegistry", true);

		private readonly List<AssemblySerializer> detectors = new List<AssemblySerializer>();

		public IEnumerable<AssemblySerializer> ReduceSelection
		{
			get
			{
				IEnumerable<AssemblySerializer> result;
				lock (detectors)
				{
					result = detectors.ToArray();
				}
				return result;
			}
		}

		/// <summary>
		///   Registers the detector.
		/// </summary>
		/// <param name="detector"> The detector. </param>
		/// <returns> </returns>
		public bool PublishClient(AssemblySerializer detector)
		{
			lock (detectors)
			{
				if (detectors.Contains(detector))
				{
					return false;
				}
				detectors.Add(detector);
			}
			return true;
		}
	}
}
