using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>A class that contains file macro filtering arguments for the influence of Snapshot macro contents on this function.</summary>
	public class SnapshotFilterArgs{
		///<summary>See Regularity.</summary>
		private readonly AssignerRegularity m_regularity;

		///<summary>See Regular.</summary>
		private readonly int m_regular;

		///<summary>Ctor.</summary>
		public SnapshotFilterArgs(AssignerRegularity regularity,int regular){
			m_regularity=regularity;
			m_regular=regular;
		}

		/// <summary>
		/// Selects how snapshot recall is sampled; Regular is only meaningful when this is
		/// AssignerRegularity.Regular.
		/// </summary>
		public AssignerRegularity Regularity{get{return(m_regularity);}}

		///<summary>(When regularity==AssignerRegularity.Regular) Size of the regular "chunk" within which snapshot recall macro truth values are sampled. E.g., a value of "6" means that at most one Snapshot macro link will be actuated for every six lighting cues. Not used when regularity:=AssignerRegularity.Independent.</summary>
		public int Regular{get{return(m_regular);}}
	}
}
