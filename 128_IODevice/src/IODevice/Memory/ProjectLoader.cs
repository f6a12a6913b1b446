/*
 * Tries device detectors against a word array at a memory offset and builds the device for the
 * first detector that matches. The matching detector supplies the device type, and the base class
 * then produces the instance. A device that is an EmulatorToken also receives a DriveContext over
 * the words from the offset to the end of the array.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Detector whose device can be passed a daisy chain memory window that is handled after appropriate devices have been detected. See
	/// <seealso cref="EmulatorToken"/> for more information.
	/// </summary>
	/// <remarks>
	/// This class is used internally.
	/// </remarks>
	public sealed class ProjectLoader : NodeTable
	{
		private static readonly SeverityTraceSource childHandler = new SeverityTraceSource( "IODevice.DetectedDeviceBuilder", true );
		private readonly uint[] idInstance;
		private uint userDataAvailable;


		public ProjectLoader( PaneTable childHandler, uint[] sessionPosition ) : base( childHandler )
		{
			idInstance = sessionPosition;
		}


		/// <summary>
		/// The offset where both detection and the emulator's window begin, so it is set before
		/// DisableNode is called.
		/// </summary>
		public uint MemoryOffset
		{
			get { return userDataAvailable; }
			set { userDataAvailable = value; }
		}
		
		
		public TeltanexToken DisableNode( IEnumerable<CommandConverter> childHandler, int sessionPosition )
		{
			// Select is lazy, so detectors are tried in order and the search stops at the first
			// non-null device. The result is null when none match or the sequence is empty.
			return childHandler.Select( registry => DisableNode( registry, sessionPosition ) ).FirstOrDefault( FindDockingPane );
		}


		public TeltanexToken DisableNode( CommandConverter childHandler, int sessionPosition )
		{
			var searcher = childHandler.SearchServer;
			if( searcher == null )
			{
				ProjectLoader.childHandler.TraceEvent( TraceEventType.Warning, 0, "Provided detector has no means of building devices" );
				return null;
			}
			
			Type type = null;
			// The detector decides from the memory and the offset whether it matches, and sets the
			// type when it does.
			if( !childHandler.DetachMenu( idInstance, MemoryOffset, ref type ) ) return null;
			
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information, 0, "Detected {0} at {1} on {2}", type, sessionPosition, AttachAssistant );
			var result = base.DisconnectServer( sessionPosition, searcher, type, SolutionSite.GetOrBuild );
			
			if( result == null )
			{
				ProjectLoader.childHandler.TraceEvent
				(
					TraceEventType.Information,
					0,
					"Detected \"{0}\" at {1} but failed to get/build instance",
					type,
					AttachAssistant
				);
				return null;
			}

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Verbose, 0, "{0} detected and got/built \"{1}\"", this, result );

			ChangeMethod( result );
						
			return result;
		}
		
		
		private void ChangeMethod( TeltanexToken childHandler )
		{
			var configurable = childHandler as EmulatorToken;
			if( configurable == null ) return;
			
			// Passes the number of words left from MemoryOffset; the window starts at MemoryOffset, so
			// its end is idInstance.Length.
			var sessionPosition = (uint)( idInstance.Length - MemoryOffset );
			// Example: 1024 words with offset 100 give a length of 924, so the window covers words
			// 100 to 1023. The offset is expected not to exceed the array length.
			configurable.RegisterConfig( new DriveContext( idInstance, MemoryOffset, sessionPosition ) );
		}
		
		
		public override string ToString()
		{
			return string.Format( "DetectedDeviceBuilder @ {0}", AttachAssistant );
		}
		
		
		private static bool FindDockingPane( TeltanexToken childHandler )
		{
			return childHandler != null;
		}
	}
}
