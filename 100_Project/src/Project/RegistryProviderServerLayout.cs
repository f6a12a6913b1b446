/*
 * Mutable snapshot of one command's progress: its id, texts, state, phase, status, type, percent,
 * results and target clients. The copy constructor copies scalars but assigns the same Result and
 * TargetClientDetails list references. Equality and the hash use the scalar fields; equality also
 * compares Result by count only, and neither looks at TargetClientDetails or the two Needs flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{

    public class RegistryProviderServerLayout
    {
        /// <summary>
        /// Both lists start empty so CleanAddin and the Result count work on a fresh instance; the
        /// public setter can still replace TargetClientDetails with null.
        /// </summary>
        public RegistryProviderServerLayout()
        {
            Result = new List<WorkElementData>();
            TargetClientDetails = new List<ProxyClientDetails>();
        }

        public RegistryProviderServerLayout(RegistryProviderServerLayout other)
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
            // Result has a private setter, so sharing the reference here is the only way a second
            // instance gets a list. Adding to either one shows in both.
            Result = other.Result;
            TargetClientDetails = other.TargetClientDetails;
            NeedsModalDialog = other.NeedsModalDialog;
            NeedsStatusBarIndicator = other.NeedsStatusBarIndicator;
        }

        public int Id { get; set; }
        public string CommandDescription { get; set; }
        public string LastMessage { get; set; }
        public string ErrorMessage { get; set; }
        public AssistantInvokerServerLayout State { get; set; }
        public GroupSettingsServerLayout ExecPhase { get; set; }
        public DriveFactoryServerLayout ExecStatus { get; set; }
        public Type CommandType { get; set; }
        public int CompletionPercent { get; set; }
        public List<WorkElementData> Result { get; private set; }
        public List<ProxyClientDetails> TargetClientDetails { get; set; }
        public bool NeedsModalDialog { get; set; }
        public bool NeedsStatusBarIndicator { get; set; }

        /// <summary>
        /// Returns each MAC address once, in order of first appearance; two client entries with the
        /// same address yield a single string.
        /// </summary>
        public List<string> CleanAddin()
        {
            return TargetClientDetails.Select(s => s.MacAddress).Distinct().ToList();
        }

        public override string ToString()
        {
            return string.Format("Id={0} Type={1} Desc={2} State={3} ExecPhase={4} ExecStatus={5} {6}% msg='{7}'",
                Id, CommandType,
                CommandDescription, State, ExecPhase, ExecStatus, CompletionPercent, LastMessage);
        }

        /// <summary>
        /// Two snapshots with different result contents but equal counts compare equal, as do
        /// snapshots that differ only in targets or the Needs flags.
        /// </summary>
        private bool AttachNode(RegistryProviderServerLayout other)
        {
            return Id == other.Id &&
                string.Equals(CommandDescription, other.CommandDescription) &&
                string.Equals(LastMessage, other.LastMessage) &&
                string.Equals(ErrorMessage, other.ErrorMessage) &&
                State == other.State &&
                ExecPhase == other.ExecPhase &&
                ExecStatus == other.ExecStatus &&
                CommandType == other.CommandType &&
                CompletionPercent == other.CompletionPercent &&
                Result.Count == other.Result.Count;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a derived instance never equals a plain one
            // even when all fields match.
            if (obj.GetType() != GetType()) return false;
            return AttachNode((RegistryProviderServerLayout)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields as AttachNode except the Result count, so equal objects
            // always get equal hashes; unchecked lets the multiply by 397 wrap on overflow.
            unchecked
            {
                var hashCode = Id;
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
    }
}
