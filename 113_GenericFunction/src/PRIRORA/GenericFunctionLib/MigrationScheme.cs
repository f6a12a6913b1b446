using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib{
	///<summary>A base class for scheme data migration scheme implementations.</summary>
	public abstract class MigrationScheme{
		///<summary>A read-only list of obsolete object signatures.</summary>
		public IReadOnlyList<string> ObsoleteMementoDataSignatures{get;protected set;}

		///<summary>A read-only list of expected new object signatures.</summary>
		public IReadOnlyList<string> ExpectedNewFunctionSignatures{get;protected set;}

		///<summary>The lowest memento version with which this scheme is compatible.</summary>
		public int LowestMementoVersion{get;protected set;}

		///<summary>The highest memento version with which this scheme is compatible.</summary>
		public int HighestMementoVersion{get;protected set;}

		///<summary>A trace source for the MigrationScheme and subclasses.</summary>
		protected static readonly SeverityTraceSource s_trace=new SeverityTraceSource("MigrationScheme",System.Diagnostics.SourceLevels.Information);

		///<summary>Traces the migration scheme signature count and then every signature.</summary>
		protected void TraceSignatureData(Dictionary<string,ValueEventArgs> orphanMementoSignaturesAndVals,IReadOnlyList<string> unassignedFunctionSignatures){
			// A null argument is reported as an error and nothing else is traced, so callers need
			// not guard before tracing.
			if(orphanMementoSignaturesAndVals==null || unassignedFunctionSignatures==null){
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error,"CheckForValidSignatures: null signatures!");
				return;
			}
			// The counts are always traced at Information level, while the full signature lists
			// are only built at Verbose.
			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information,string.Format("CheckForValidSignatures called with data count {0} func count {1}",orphanMementoSignaturesAndVals.Count,unassignedFunctionSignatures.Count));
			// The check avoids formatting both collections into strings when Verbose tracing is
			// off, since that cost grows with the data size.
			if(s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)==true){
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose,"CheckForValidSignatures called with data [{0}]",orphanMementoSignaturesAndVals.AsString(false,false," "));
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose,"CheckForValidSignatures called with funcs [{0}]",unassignedFunctionSignatures.AsString(false,false," "));
			}
		}

		///<summary>Is memento data of the indicated version valid for migration?</summary>
		public bool DataVersionValidForMigration(int mementoVersion){
			// Both bounds are inclusive, so a scheme with Lowest 3 and Highest 5 accepts versions
			// 3, 4 and 5; if Lowest exceeds Highest no version is accepted.
			bool ret=false;
			if(mementoVersion>=LowestMementoVersion && mementoVersion<=HighestMementoVersion){
				ret=true;
			}
			return(ret);
		}

		///<summary>Overridable function to tell whether this scheme is applicable for the supplied data.</summary>
		public abstract bool CheckForValidSignatures(Dictionary<string,ValueEventArgs> orphanMementoSignaturesAndVals,IReadOnlyList<string> unassignedFunctionSignatures,int dataMementoVersion);
		
		///<summary>Name of scheme for tracing.</summary>
		public abstract string Name{get;}

		///<summary>Migrate data from data memento into signatures.</summary>
		public abstract List<SignatureAndValue> MigrateData(Dictionary<string,ValueEventArgs> orphanMementoSignaturesAndVals,IReadOnlyList<string> unassignedFunctionSignatures,int dataMementoVersion);
	}
}
