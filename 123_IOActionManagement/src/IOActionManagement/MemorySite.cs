using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Storage of output actions.
	/// </summary>
	internal abstract class MemorySite<TAction>
		: PluginHelper<TAction> where TAction : OutputAction
	{
		#region Private

		#endregion Private

		protected MemorySite()
		{
		}

	}

	/// <summary>
	/// Manager for GPI output actions.<br/>
	/// Handles storage of actions.
	/// </summary>
	internal class BuilderManager
		: MemorySite<GpiOutputAction>
	{
		#region Private

		BuilderManager(){}

		#endregion Private
		#region Singleton

		/// <summary>
		/// Lazy gives a single instance per process, created on first use.
		/// </summary>
		static readonly
			Lazy<BuilderManager>
			instance = new Lazy<BuilderManager>(() => new BuilderManager());

		public static BuilderManager QuoteDeployment { get { return instance.Value; } }
		#endregion Singleton
	}
}
