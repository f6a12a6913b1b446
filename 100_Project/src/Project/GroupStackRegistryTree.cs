using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Captures the details of a Server Command including its status.
    /// </summary>
    public class GroupStackRegistryTree
    {
        /// <summary>
        /// Both lists start empty so RebuildImage and the equality check never meet a null list on
        /// a freshly made instance.
        /// </summary>
        public GroupStackRegistryTree()
        {
            Result = new List<WorkElementData>();
            TargetClientDetails = new List<ProxyClientDetails>();
        }

         /// <summary>
         /// Shallow copy: Result and TargetClientDetails are shared with the source, so changing a
         /// list through either instance is seen by both. Throws if other is null.
         /// </summary>
         public GroupStackRegistryTree(GroupStackRegistryTree other)
        {
            Id = other.Id;
            CommandDescription = other.CommandDescription;
            LastMessage = other.LastMessage;
            ErrorMessage = other.ErrorMessage;
            State = other.State;
            ExecPhase = other.ExecPhase;
            ExecStatus = other.ExecStatus;
            CommandType = other.CommandType;
            CompletionPercent = other.CompletionPercent;
            Result = other.Result;
            TargetClientDetails = other.TargetClientDetails;
            NeedsModalDialog = other.NeedsModalDialog;
            NeedsStatusBarIndicator = other.NeedsStatusBarIndicator;
        }

        /// <summary>
        /// Unique numeric identifier of the command.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Description of the command in progress. Useful for user feedback detailing what is currently happening.
        /// </summary>
        public string CommandDescription { get; set; }

        /// <summary>
        /// The most recent information message text.
        /// </summary>
        public string LastMessage { get; set; }
        
        /// <summary>
        /// The most recent warning or failure message text.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// High level state of command currently running.
        /// </summary>
        public PageResolverRegistryTree State { get; set; }

        /// <summary>
        /// Specific execution phase currently running.
        /// </summary>
        public ResourceQueueRegistryTree ExecPhase { get; set; }

        /// <summary>
        /// Specific execution status that the current execution phase is in.
        /// </summary>
        public ActivatorEventArgsRegistryTree ExecStatus { get; set; }
       
        /// <summary>
        /// Command type.
        /// </summary>
        public Type CommandType { get; set; }

        /// <summary>
        /// Percent completion of the command.
        /// </summary>
        public int CompletionPercent { get; set; }

        /// <summary>
        /// Result that the command returns when it completes.
        /// </summary>
        public List<WorkElementData> Result { get; private set; }

        /// <summary>
        /// List of client details that the command connects to.
        /// </summary>
        public List<ProxyClientDetails> TargetClientDetails { get; set; }

        /// <summary>
        /// If true a modal display is required.
        /// </summary>
        public bool NeedsModalDialog { get; set; }

        /// <summary>
        /// If true a status bar indicator is required to be displayed whilst this command is executing.
        /// </summary>
        public bool NeedsStatusBarIndicator { get; set; }

        /// <summary>
        /// Returns each MAC address once, in the order it first appears. For example, three targets
        /// with MACs A, B, A give [A, B]. An empty target list gives an empty list.
        /// </summary>
        public List<string> RebuildImage()
        {
            return TargetClientDetails.Select(tcd => tcd.MacAddress).Distinct().ToList();
        }

        public override string ToString()
        {
            return String.Format("Id={0} Type={1} Desc={2} State={3} ExecPhase={4} ExecStatus={5} {6}% msg='{7}'",
                                 Id, CommandType, CommandDescription, State, ExecPhase, ExecStatus, CompletionPercent, LastMessage);
        }

        #region equality handling

        /// <summary>
        /// Result is compared only by count, so two commands with the same fields and equally long
        /// but different results are equal. TargetClientDetails, NeedsModalDialog and
        /// NeedsStatusBarIndicator are not compared.
        /// </summary>
        private bool Equals(GroupStackRegistryTree other)
        {
            return Id == other.Id && string.Equals(CommandDescription, other.CommandDescription) &&
                   string.Equals(LastMessage, other.LastMessage) && string.Equals(ErrorMessage, other.ErrorMessage) &&
                   State == other.State && ExecPhase == other.ExecPhase && ExecStatus == other.ExecStatus &&
                   CommandType == other.CommandType && CompletionPercent == other.CompletionPercent &&
                   Result.Count == other.Result.Count;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base
            // instance even when all fields agree.
            if (obj.GetType() != GetType()) return false;

            return Equals((GroupStackRegistryTree)obj);
        }

        /// <summary>
        /// Uses only fields that Equals also compares, so equal objects always hash the same.
        /// Result is left out because Equals compares only its count. The value changes when any of
        /// these mutable properties change, so an instance used as a dictionary key must not be
        /// modified.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplying by 397 may overflow, and wrapping is intended here rather than raising
            // an exception.
            unchecked
            {
                int hashCode = Id;
                hashCode = (hashCode * 397) ^ (CommandDescription != null ? CommandDescription.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LastMessage != null ? LastMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)State;
                hashCode = (hashCode * 397) ^ (int)ExecPhase;
                hashCode = (hashCode * 397) ^ (int)ExecStatus;
                hashCode = (hashCode * 397) ^ (CommandType != null ? CommandType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CompletionPercent;
                return hashCode;
            }
        }

        #endregion
    }
}
