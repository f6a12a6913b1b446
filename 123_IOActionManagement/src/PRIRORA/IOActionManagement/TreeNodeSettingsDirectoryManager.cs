/*
 * Adds to the sorted, ID-keyed action directory an overload of RemoveTeltanex that also hands back
 * the removed input action's fire handler.
 */
using System;

using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Abstract <see cref="T:PRIRORA.TalbeVik.InputActionLib.InputAction" /> Directory.
    /// </summary>
    /// <typeparam name="TAction">Type restricting to derived <see cref="T:PRIRORA.TalbeVik.InputActionLib.InputAction" />.</typeparam>
    internal abstract class TreeNodeSettingsDirectoryManager<TAction> : MenuSerializerDirectoryManager<TAction> where TAction : InputAction
	{
		protected TreeNodeSettingsDirectoryManager() : base()
		{}

		public void RemoveTeltanex(int ID, out InputAction.FireHandler fireHandler)
		{
		    TAction inputAction = QuoteProject(ID);
			// An unknown ID gives a null handler and leaves the directory unchanged.
			if (inputAction == null)
			{
				fireHandler = null;
			}
			else
			{
				fireHandler = inputAction.GetFireHandler();
				RemoveTeltanex(ID);
			}
		}
	}
}
