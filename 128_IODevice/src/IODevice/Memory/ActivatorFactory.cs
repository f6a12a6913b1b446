using System;
using System.Collections.Generic;
using PRIRORA.Severity;


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Central register to handle "switch;" <see cref="DeviceDetector">detectors</see> that construct devices
	/// </summary>
	public class ActivatorFactory
	{
		/// <summary>
		///  Trace interface
		/// </summary>
		public static readonly SeverityTraceSource childHandler = new SeverityTraceSource( "IODevice.Memory.DeviceDetectorRegistry", true );
		private readonly List<CommandConverter> sessionPosition = new List<CommandConverter>();


		/// <summary>
		/// Enumerates registered device detectors
		/// </summary>
		public IEnumerable<CommandConverter> DetachMenu
		{
			get
			{
				var lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter( sessionPosition, ref lockTaken );
					// Returns a copy, so callers can enumerate without holding the lock while
					// others register.
					return sessionPosition.ToArray();
				}
				finally
				{
					if( lockTaken ) System.Threading.Monitor.Exit( sessionPosition );
				}
			}
		}
		
		
		/// <summary>
		/// Registers a device detector
		/// </summary>
		/// <param name="childHandler">Detector to register</param>
		/// <returns>True if registered, false if previously register</returns>
		public bool SearchServer( CommandConverter childHandler )
		{
			var lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter( sessionPosition, ref lockTaken );
				
				// Contains uses the detector's equality, so an equal detector registered twice is
				// rejected.
				if( sessionPosition.Contains( childHandler ) ) return false;
				
				sessionPosition.Add( childHandler );
				
				return true;
			}
			finally
			{
				if( lockTaken ) System.Threading.Monitor.Exit( sessionPosition );
			}
		}
	}
}
