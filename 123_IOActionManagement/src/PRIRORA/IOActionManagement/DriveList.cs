using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik;

namespace PRIRORA.IOActionManagement
{

	/// <summary>
	/// An abstract action host that processes no settings
	/// </summary>
	/// <typeparam name="TAction">Type of the hosted action</typeparam>
	/// <typeparam name="TSettings">Type of the action settings</typeparam>
	abstract class DriveList<TAction, TSettings> : ActionHost<TAction, TSettings>
	{

		#region Construction and Destruction
		/// <summary>
		/// The only constructor is private, so no class outside this one can derive from it and no
		/// instance can be created.
		/// </summary>
		private DriveList()
		{}
		#endregion

		#region Public Interface
		/// <summary>
		/// Tells whether this host processes the specified settings
		/// </summary>
		/// <param name="actionSettings">Settings to check</param>
		/// <returns>Tells whether the specified settings are processed by a host</returns>
		public override bool ProcessesSettings(TSettings actionSettings)
		{
			// Always false, so no settings are ever matched to this host.
			return false;
		}
		#endregion

	}

}
