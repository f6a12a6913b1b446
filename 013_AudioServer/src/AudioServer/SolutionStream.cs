/*
 * A LineCollection subtype that is built through the base factory, registered through the base
 * InsertMethod, and that stores any IGainProcess gain it receives in ResolveStore.
 */
using PRIRORA.AudioEngineLib;
using AudioServer.Common;
using PRIRORA.MidiUtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.ModalDialogLib;
using BulkIO.GenericControl;

namespace AudioServer
{
	#region Capture transaction

	class SolutionStream: LineCollection, IGainProcess
	{
		#region Construction

		// client based creation
		protected SolutionStream(ClientSite host, AdderProcess light)
			: base(host, light)
		{
		}

		public static SolutionStream PublishActivity(ClientSite host)
		{
			// The lambda builds the instance, and the as cast turns a non-SolutionStream result
			// from the base factory into null.
			return PublishActivity(host, (_host, _light)=>new SolutionStream(host, _light)) as SolutionStream;
		}

		public static void InsertMethod(SolutionStream transaction)
		{
			LineCollection.InsertMethod(transaction);
		}

		#endregion

		#region synch sends

		/// <summary>
		/// The property only has a setter, so the gain can be set but not read back through
		/// IGainProcess.
		/// </summary>
		double IGainProcess.Gain { set { this.ResolveStore = value; } }

		#endregion
	}
	#endregion
}
