using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
	/// <summary>
	/// Keeps track of the tag ↔ {machineIpAddr, applicationTypeString, slot}
	/// mappings that are active on the system at a given time. A client on the
	/// same machine whose process ID has changed may replace a tag that was
	/// assigned by its previous instance.
	/// </summary>
	internal class NetworkManagerActivityQueue
	{
		#region Fields
		/// <summary>
		/// Raised when a tag is assigned.
		/// </summary>
		public EventHandler<TagSignalEventArgs> NetworkEvent;

		/// <summary>
		/// Raised after a tag is removed, with a copy of the removed assignment whose process ID is
		/// set to -1.
		/// </summary>
		public EventHandler<TagSignalEventArgs> TagRemovedEvent;

		/// <summary>
		/// Keep track of who has what Tag to see if duplicates are opening up or
		/// something - we should allow clients not to re-request a tag though.
		/// </summary>
		private readonly SortedDictionary<string, TagAssignmentData> _tagMap =
			new SortedDictionary<string, TagAssignmentData>();

		private static readonly SeverityTraceSource _sTrace =
			new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

		private string _currentServerIpAddress;
		#endregion

		public NetworkManagerActivityQueue( string serverIpAddress )
		{
			CurrentServerIpAddress = serverIpAddress;
		}

		public string CurrentServerIpAddress
		{
			get { return _currentServerIpAddress; }
			private set { _currentServerIpAddress = value; }
		}

		/// <summary>
		/// Adds the given TagAssignmentData to the manager.
		/// </summary>
		/// <param name="assignment"> The client assignment data </param>
		/// <param name="isRemote">
		/// If true, restrict the max configured slot number to "Remote" slots
		/// </param>
		/// <returns> True if Tag was added; otherwise, false. </returns>
		public bool AddTag( TagAssignmentData assignment, bool isRemote )
		{
			// Remote clients are limited to Server.MaxRemoteClientIndex, local ones to
			// Server.MaxLocalClientIndex; the index is 1-based.
			int maxSlot = isRemote
								? Server.MaxRemoteClientIndex
								: Server.MaxLocalClientIndex;

			// Slot 0 is rejected as well as anything above the limit, so valid slots run from 1 to
			// maxSlot inclusive.
			if( assignment.SlotIndex > maxSlot || ( assignment.SlotIndex == 0 ) )
			{
				_sTrace.TraceEvent( TraceEventType.Error, 0,
								   "AddTag: The slot index {0} is invalid", assignment.SlotIndex );
				return false;
			}

			string tagString = CreateTagString( assignment );

			lock( _tagMap )
			{
				// The key omits the machine and process, so two clients with the same group type,
				// app type and slot collide here.
				if( _tagMap.ContainsKey( tagString ) )
				{
					// Allow a client to add the same tag again if the process ID has changed 
					// - allowing clients to replace tags assigned by a previous instance.
					var otherAssignment = _tagMap[ tagString ];

					// A new process on the same machine may take over the tag; a different
					// machine, or the same process asking again, is refused.
					if( ( otherAssignment.MachineIpAddr == assignment.MachineIpAddr ) &&
						( otherAssignment.AppProcessId != assignment.AppProcessId ) )
					{
						_sTrace.TraceEvent( TraceEventType.Warning, 0,
										   $"AddTag: Replacing tag data {assignment} for client at {assignment.MachineIpAddr} "
										   + $"whose Process ID has changed from {otherAssignment.AppProcessId} to {assignment.AppProcessId}" );
					}
					else
					{
						_sTrace.TraceEvent( TraceEventType.Error, 0,
										   $"AddTag: {( isRemote ? "remote" : "local" )} client Tag {tagString} is already assigned to {otherAssignment.MachineIpAddr}:{otherAssignment.AppProcessId}" );
						return false;
					}
				}

				// Overwrites any earlier entry, so a replaced instance gets no removal event, only
				// the new assignment event.
				_tagMap[ tagString ] = assignment;

				// Raised while the lock is held, so a handler that calls back into this class on
				// another thread will block until it returns.
				OnTagAssigned( tagString, assignment );

				return true;
			}
		}

		/// <summary>
		/// Removes the given TagAssignmentData from the manager, if it exists.
		/// </summary>
		/// <param name="assignment"> The client assignment data </param>
		/// <returns> True if Tag was removed; otherwise, false. </returns>
		public bool RemoveTag( TagAssignmentData assignment )
		{
			string tagString = CreateTagString( assignment );
			lock( _tagMap )
			{
				if( _tagMap.ContainsKey( tagString ) )
				{
					var tagData = _tagMap[ tagString ];
					// Only the process that holds the tag may remove it; a stale request from an
					// earlier instance on the same machine is refused.
					if( ( tagData.AppProcessId == assignment.AppProcessId ) &&
						( tagData.MachineIpAddr == assignment.MachineIpAddr ) )
					{
						return RemoveTagAndGenerateEvent( tagString );
					}
					else
					{
						_sTrace.TraceEvent( TraceEventType.Error, 0,
										   $"RemoveTag: failed to remove client Tag {tagString}: found tag data {tagData.MachineIpAddr}:{tagData.AppProcessId} " +
										   $"does not match incoming data {assignment.MachineIpAddr}:{assignment.AppProcessId}" );
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Removes all TagAssignmentData belonging to the given machine, if any exist.
		/// </summary>
		/// <param name="machineIpAddr"> The client IP address </param>
		/// <returns> True if assignments found; otherwise, false. </returns>
		public bool RemoveTag( string machineIpAddr )
		{
			// Wrapped in an assignment only to reuse the machine address field; blank addresses
			// match nothing and return false.
			var clientTags = new TagAssignmentData { MachineIpAddr = machineIpAddr };
			if( string.IsNullOrWhiteSpace( clientTags.MachineIpAddr ) )
			{
				return false;
			}

			lock( _tagMap )
			{
				// Copied to an array first because removing entries while enumerating the
				// SortedDictionary would throw.
				var tagsToRemove =
					_tagMap.Where( x => x.Value.MachineIpAddr.Equals( clientTags.MachineIpAddr ) ).ToArray();
				foreach( var tstv in tagsToRemove )
				{
					RemoveTagAndGenerateEvent( tstv.Key );
				}

				return tagsToRemove.Length > 0;
			}
		}

		/// <summary>
		/// Looks for an assignment containing the desired client's ip address
		/// </summary>
		/// <param name="client"> The client details </param>
		/// <returns> The matching tag, or an empty string. </returns>
		public string LookupTagFromClient( ProxyClientDetails client )
		{
			lock( _tagMap )
			{
				// Returns the first match in key order; if one machine runs the same app type in
				// several slots, the later ones are never found here.
				return
				   _tagMap.FirstOrDefault(
					  kvp =>
					  ( kvp.Value.AppType == client.Type ) &&
					  ( kvp.Value.MachineIpAddr == client.IpAddress ) ).Key ?? string.Empty;
			}
		}

		/// <summary>
		/// Gets the slot number associated with a <code>ProxyClientDetails</code>
		/// instance.
		/// </summary>
		/// <param name="client"> The client details. </param>
		/// <returns> The client's slot number. </returns>
		public uint? GetClientSlotNumberFromProxyClientDetails( ProxyClientDetails client )
		{
			var assignment = FindMatchingAssignment( client );

			if( assignment == null )
			{
				return null;
			}

			// Slot indices are the 1-based values accepted by AddTag.
			return assignment.SlotIndex;
		}

		#region Obsolete methods
		public bool IsTagPresent( string apptypeAndSlot )
		{
			lock( _tagMap )
			{
				return _tagMap.ContainsKey( apptypeAndSlot );
			}
		}

		/// <summary>
		/// Rewrites every entry held by the current server address, then adopts the new address so
		/// later calls compare against it.
		/// </summary>
		public void RemakeLocalMachineIpAddressTags( string newServerIpAddress )
		{
			lock( _tagMap )
			{
				// Loop through all the tag data with a matching IpAddress and fix them.
				foreach( var kvp in _tagMap )
				{
					if( kvp.Value.MachineIpAddr == CurrentServerIpAddress )
					{
						// Changes the stored object in place; the dictionary keys do not contain
						// the address, so they stay valid.
						kvp.Value.MachineIpAddr = newServerIpAddress;
						_sTrace.TraceEvent( TraceEventType.Warning, 0,
						   $"RemakeLocalMachineIpAddressTags: Slot'{kvp.Key}' -> Client:{kvp.Value.MachineIpAddr} {kvp.Value.AppType} {kvp.Value.SlotIndex} {kvp.Value.NetworkGroupName}" );
					}
				}
				CurrentServerIpAddress = newServerIpAddress;
			}
		}
		#endregion // OBSOLETE

		#region Private Methods

		/// <summary>
		/// Creates a string to index data: this is the network group type
		/// concatenated with the apptype and the slot index: used in TagMap.
		/// </summary>
		private string CreateTagString( TagAssignmentData assignment )
		{
			// Example: a local group, app type "Viewer" and slot 3 give "LocalViewer3". The group
			// name itself is not in the key, so every remote group shares one "Remote" prefix.
			var retVal =
				$"{TypeOfNetworkGroupName( assignment.NetworkGroupName )}{assignment.AppType}{assignment.SlotIndex}";
			_sTrace.TraceEvent( TraceEventType.Information, 0,
							   "CreateTagString: made {0}", retVal );
			return retVal;
		}

		public List<string> LookupTagFromNetworkGroupAndTag( ProxyClientDetails requestingClient )
		{
			lock( _tagMap )
			{
				// Re-entering the same lock from FindMatchingAssignment is allowed because Monitor
				// locks are re-entrant on one thread.
				var referenceAssignment = FindMatchingAssignment( requestingClient );

				if( referenceAssignment != null )
				{
					// The reference client was found in the tag map.
					// Return all clients in the same network group with the same slot.
					return _tagMap.Where(
					   kvp =>
					   !kvp.Value.Equals( referenceAssignment ) &&
					   kvp.Value.NetworkGroupName.Equals( requestingClient.NetworkGroup ) &&
					   kvp.Value.SlotIndex.Equals( referenceAssignment.SlotIndex ) ).Select( kvp => kvp.Key ).ToList();
				}
				else
				{
					// The reference client was not found in the tag map.
					// Return an empty list.
					return new List<string>();
				}
			}
		}

		/// <summary>
		/// Looks for an assignment containing the same client as the supplied <code>client</code>.
		/// </summary>
		private TagAssignmentData FindMatchingAssignment( ProxyClientDetails client )
		{
			lock( _tagMap )
			{
				var kvp =
				   _tagMap.FirstOrDefault(
					  (k) =>
					  ( k.Value.AppType == client.Type ) &&
					  ( k.Value.MachineIpAddr == client.IpAddress ) );
				// FirstOrDefault on a dictionary yields a default pair when nothing matches, so
				// Value is null in that case.
				return kvp.Value;
			}
		}

		private bool RemoveTagAndGenerateEvent( string tagString )
		{
			// Callers already hold the lock; taking it again keeps this method consistent when it
			// is called on its own.
			lock( _tagMap )
			{
				if( _tagMap.ContainsKey( tagString ) )
				{
					var tag = _tagMap[ tagString ];
					_tagMap.Remove( tagString );

					OnTagRemoved( tagString, tag );
					return true;
				}
				return false;
			}
		}

		private void OnTagAssigned( string tag, TagAssignmentData data )
		{
			// Copied to a local so a handler removed on another thread between the check and the
			// call does not cause a null reference.
			EventHandler<TagSignalEventArgs> handler = NetworkEvent;
			if( null != handler )
			{
				handler( this,
						 new TagSignalEventArgs
						 {
							 Tag = tag,
							 Data = new TagAssignmentData( data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex, -1 )
						 } );
			}
		}

		private void OnTagRemoved( string tag, TagAssignmentData data )
		{
			EventHandler<TagSignalEventArgs> handler = TagRemovedEvent;
			if( null != handler )
			{
				handler( this,
						 new TagSignalEventArgs
						 {
							 Tag = tag,
							 Data = new TagAssignmentData( data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex, -1 )
						 } );
			}
		}

		/// <summary>
		/// Prints the contents of the Tag map - intended for debug use.
		/// </summary>
		public void PrintTagMap()
		{
			lock( _tagMap )
			{
				foreach( var kvp in _tagMap )
				{
					Console.WriteLine( "Slot:{0} -> Client:{1} {2} {3} {4} {5}", kvp.Key, kvp.Value.MachineIpAddr,
									  kvp.Value.AppType, kvp.Value.SlotIndex, kvp.Value.NetworkGroupName, kvp.Value.AppProcessId );
				}
			}
		}

		private static string TypeOfNetworkGroupName( string networkGroupName )
		{
			// Throws if the assignment has no network group name, because Equals is called on a
			// null string.
			if( networkGroupName.Equals( NetworkGroupManager.Instance.GetNetworkGroup() ) )
			{
				return "Local";
			}
			return "Remote";
		}
		#endregion
	}
}
