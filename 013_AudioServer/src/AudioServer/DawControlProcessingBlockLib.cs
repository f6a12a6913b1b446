using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;

namespace AudioServer
{
	#region This part has been backported from Tempest 1.3

	#region Specialized processing blocks subclassed from ProcessingBlock
	/// <summary>
	/// FileTable abstract base class processing block type that extends ProcessingBlock.
	/// </summary>
	abstract class FileTable : ProcessingBlock
	{
		protected FileTable(PRIRORA.NetworkTypes.AssignerRegularity regular, int idx, PRIRORA.NetworkTypes.AutoSection domainOfOrigin, PRIRORA.NetworkTypes.LedColourType ledHeader = 0, bool indicates = false)
			: base(regular, idx, domainOfOrigin, ledHeader, indicates, false)
		{
		}

		public void CloseDeployment()
		{
			// Only DAW functions are reset; other disableable functions keep their current state.
			foreach (DisableableAssignerFunction function in AllDisableableAssignerFunctions)
			{
				if (function is DawAssignerFunction daf)
					daf.ResetToDefaultValue();
			}
		}
	}
	#endregion

	#region Processing path
	/// <summary>
	/// AssemblyOptions class, which extends Path and implements a Tempest processing path.
	/// </summary>
	internal class AssemblyOptions : Path
	{
		private bool isInUse;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="regular">Assigner regularity</param>
		/// <param name="idx">index</param>
		public AssemblyOptions(PRIRORA.NetworkTypes.AssignerRegularity regular, int idx) : base(regular, idx)
		{
			// A new path is not in use until SortFile marks it so.
			isInUse = false;  // not in use by default
		}

		/// <summary>
		/// This property returns whether the service is in use or not.
		/// </summary>
		public override bool InUse
		{
			get
			{
				return isInUse;
			}
		}

		public void SortFile(bool inUse)
		{
			isInUse = inUse;
			// Listeners are notified on every call, even when the value has not changed.
			OnInUseChanged(false);
		}

		public void CloseDeployment()
		{
			// Resets each DAW processing block on this path back to its default values.
			foreach (var fileTable in AllProcessingBlocks.OfType<FileTable>())
				fileTable.CloseDeployment();
		}
	}
	#endregion

	#endregion
}
