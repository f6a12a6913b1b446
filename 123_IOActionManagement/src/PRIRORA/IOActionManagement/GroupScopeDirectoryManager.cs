/*
 * Abstract action host whose ProcessesSettings returns false for every TSettings value, so it
 * claims no settings at all.
 */
using System;

using PRIRORA.TalbeVik;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Action host that processes no settings.
	/// </summary>
	abstract class GroupScopeDirectoryManager<TAction, TSettings>
		: ActionHost<TAction, TSettings>
		where TAction : ActionBase
		where TSettings : class
	{
		private GroupScopeDirectoryManager() : base()
		{ }

		public override bool ProcessesSettings(TSettings actionSettings)
		{
			return false;
		}
	}
}
