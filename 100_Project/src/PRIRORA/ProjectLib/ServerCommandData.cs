/*
 * Holds the state of a command while the server is processing it: its id, type, description,
 * messages, phase, status, progress, results and target clients. Value equality and hashing
 * compare a shared set of these fields, so snapshots of a command can be compared. The copy
 * constructor lets a caller take such a snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
	// ServerCommandData
	//
	// This is Data for a Command that is "Live" in the Server and being processed.
	public class ServerCommandData
	{
		public ServerCommandData()
		{
			Result = new List<WorkElementData>();
			TargetClientDetails = new List<ProxyClientDetails>();
		}

		/// <summary>
		/// The two lists are copied by reference, so the copy and the source share the same Result
		/// and TargetClientDetails lists, and changes made through either one are seen by both.
		/// </summary>
		public ServerCommandData(ServerCommandData other)
		{
			Id					= other.Id;
			CommandDescription	= other.CommandDescription;
			LastMessage			= other.LastMessage;
			ErrorMessage		= other.ErrorMessage;
			State				= other.State;
			ExecPhase			= other.ExecPhase;
			ExecStatus			= other.ExecStatus;
			CmdType				= other.CmdType;
			CompletionPercent	= other.CompletionPercent;
			Result				= other.Result;
			TargetClientDetails	= other.TargetClientDetails;
			NeedsModalDialog	= other.NeedsModalDialog;
			NeedsStatusBarIndicator = other.NeedsStatusBarIndicator;
			FilePath			= other.FilePath;
		}

		public int Id { get; set; }
		public string CommandDescription { get; set; }
		public string LastMessage { get; set; }
		public string ErrorMessage { get; set; }
		public CommandState State { get; set; }
		public WorkPhase ExecPhase { get; set; }
		public WorkStatus ExecStatus { get; set; }
		public CommandType CmdType { get; set; }
		public int CompletionPercent { get; set; }
		/// <summary>
		/// Only the constructors assign this list; callers can change its contents but cannot
		/// replace it.
		/// </summary>
		public List<WorkElementData> Result { get; private set; }
		public List<ProxyClientDetails> TargetClientDetails { get; set; }
		public bool NeedsModalDialog { get; set; }
		public bool NeedsStatusBarIndicator { get; set; }
		public string FilePath { get; set; }

		/// <summary>
		/// Returns each distinct IP address once, in first-seen order; for example, targets at A,
		/// B, A give [A, B]. TargetClientDetails must not be null, because its setter is public and
		/// it can be replaced.
		/// </summary>
		public List<string> TargetClientIpAddresses()
		{
			return TargetClientDetails.Select(x => x.IpAddress).Distinct().ToList();
		}

		public override string ToString()
		{
			return
				string.Format("Id={0} Type={1} Desc={2} State={3} ExecPhase={4} ExecStatus={5} {6}% msg='{7}'", Id,
							  CmdType,
							  CommandDescription, State, ExecPhase, ExecStatus, CompletionPercent, LastMessage);
		}

		/// <summary>
		/// The GetType check makes an instance of a derived type unequal to a base instance, even
		/// when the fields match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if( ReferenceEquals(null, obj) )
				return false;
			if( ReferenceEquals(this, obj) )
				return true;
			if( obj.GetType() != GetType() )
				return false;
			return Equals((ServerCommandData)obj);
		}

		/// <summary>
		/// Result is compared only by its Count, and TargetClientDetails, NeedsModalDialog and
		/// NeedsStatusBarIndicator are not compared at all. So two commands with different results
		/// of the same length are equal.
		/// </summary>
		private bool Equals(ServerCommandData other)
		{
			// Result is mutable!!!
			return Id == other.Id &&
			       string.Equals(CommandDescription, other.CommandDescription) &&
			       string.Equals(LastMessage, other.LastMessage) &&
			       string.Equals(ErrorMessage, other.ErrorMessage) &&
			       State == other.State &&
				   ExecPhase == other.ExecPhase &&
			       ExecStatus == other.ExecStatus &&
			       CmdType == other.CmdType &&
			       CompletionPercent == other.CompletionPercent &&
			       Result.Count == other.Result.Count &&
			       string.Equals(FilePath, other.FilePath);
		}

		/// <summary>
		/// Hashes a subset of the fields Equals compares, so equal objects always get the same
		/// hash. The unchecked block lets the repeated multiply-by-397 and XOR wrap on overflow
		/// instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Id;
				hashCode = (hashCode * 397) ^ (CommandDescription != null ? CommandDescription.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (LastMessage != null ? LastMessage.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)State;
				hashCode = (hashCode * 397) ^ (int)ExecPhase;
				hashCode = (hashCode * 397) ^ (int)ExecStatus;
				hashCode = (hashCode * 397) ^ (int)CmdType;
				hashCode = (hashCode * 397) ^ CompletionPercent;
				hashCode = (hashCode * 397) ^ (FilePath != null ? FilePath.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
