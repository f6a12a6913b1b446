/*
 * A filter stage of the equaliser that can be mapped to one band. While it is mapped, it takes its
 * gain and frequency from the owning PathDictionary; while it is not, it uses the base class
 * values.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer
{
	/// <summary>
	/// Defines AudioServer.VectorSet
	/// </summary>
	internal class VectorSet : ViewCollection
	{

		private readonly PathDictionary owner;

        /// <summary>
        /// Null means no band is mapped; ExtractConfig sets it.
        /// </summary>
        private int? bandNum;

	    public VectorSet(int stageIndex, PathDictionary eqBlock, AssignerRegularity regularity, int regularNumber, string namePrefix, string stageName, double frequencyScale, List<TeltanexService> parameters, List<ToolboxResolver> toolboxResolvers)
			: base(stageIndex, eqBlock, regularity, regularNumber, namePrefix, stageName, frequencyScale, parameters, 0, 0, 1, 1, false, false, false, false, false, false, false, toolboxResolvers)
		{
			owner = eqBlock;
		}

        public int? BandNum
        {
            get { return bandNum; }
            set { bandNum = value; }
        }

		/// <summary>
		/// Returns the mapped band's current gain, or the base value when there is no owner or no
		/// band.
		/// </summary>
		public override double EditPartition()
		{
            if (owner == null || BandNum == null)
				return base.EditPartition();
			
            return owner.CloneDisk((int) BandNum);
		}

		/// <summary>
		/// Returns the mapped band's frequency in Hz, or the base value when there is no owner or
		/// no band.
		/// </summary>
		public override double ExitConfig()
		{
            if (owner == null || BandNum == null)
				return base.ExitConfig();

            return owner.AttachCommand((int) BandNum);
		}

	}
}
