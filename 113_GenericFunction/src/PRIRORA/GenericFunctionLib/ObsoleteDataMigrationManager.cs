using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib{
	///<summary>Handles migrating data from obsolete signatures to new signatures when such is possible using registered migration schemes.</summary>
	public class ObsoleteDataMigrationManager{
		///<summary>The list of available migration schemes, in order from most restrictive to least restrictive.</summary>
		private readonly List<MigrationScheme> migrationSchemes=new List<MigrationScheme>();

		///<summary>Tracing source for this class.</summary>
		private static readonly SeverityTraceSource s_trace=new SeverityTraceSource("ObsoleteDataMigrationManager",System.Diagnostics.SourceLevels.Information);

		///<summary>Adds a migration scheme to the list of available ones. Should be called in the order in which migration schemes were added to the project.</summary>
		public void RegisterMigrationScheme(MigrationScheme migrationScheme){
			migrationSchemes.Add(migrationScheme);
		}

		///<summary>Attempts to find a migrationScheme capable of handling incoming mementoData. If one is found, its output is returned.</summary>
		public Dictionary<string,ValueEventArgs> GetMigratedMementoData(Dictionary<string,ValueEventArgs> orphanMementoSignaturesAndValues,IReadOnlyList<string> unassignedFunctionSignatures,int mementoVersion,int currentFileVersion){
			// An empty dictionary, never null, is returned when no scheme applies or every
			// applicable scheme yields nothing.
			Dictionary<string,ValueEventArgs> ret=new Dictionary<string,ValueEventArgs>();
			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose,string.Format("GetMigratedMementoData called for saved ver={0} our ver={1}",mementoVersion,currentFileVersion));
			// Every registered scheme is tried in registration order, not just the first match, so
			// several schemes can contribute to one result.
			foreach(MigrationScheme scheme in migrationSchemes){
				// The cheap version range test comes first so signature checks run only on schemes
				// that accept this memento version.
				if(scheme.DataVersionValidForMigration(mementoVersion)){
					if(scheme.CheckForValidSignatures(orphanMementoSignaturesAndValues,unassignedFunctionSignatures,mementoVersion)){
						s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information,"GetMigratedMementoData triggered scheme \""+scheme.Name+"\"");
						// Each scheme receives the same original orphan data and unassigned
						// signatures, not what earlier schemes already migrated.
						List<SignatureAndValue> migratedData=scheme.MigrateData(orphanMementoSignaturesAndValues,unassignedFunctionSignatures,mementoVersion);
						// A null result from MigrateData is treated the same as an empty list.
						if(migratedData!=null){
							foreach(SignatureAndValue nextMigratedData in migratedData){
								// Dictionary.Add throws if two schemes, or one scheme twice,
								// produce the same signature, so schemes must not overlap in their
								// output.
								ret.Add(nextMigratedData.Signature,nextMigratedData.Value);
							}
						}
					}
				}
			}
			// The summary trace is only written when at least one signature was migrated.
			if(ret.Count>0){
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information,"GetMigratedMementoData returning signatures: \""+ret.Keys.AsString(false,false," ")+"\"");
			}
			return(ret);
		}
	}
}
