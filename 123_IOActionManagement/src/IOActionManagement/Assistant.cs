/*
 * Keeps the GPI input actions in one lazily created shared store, and adds a removal step that
 * hands back the removed action's fire handler so a replacement action can keep it.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Storage of input actions.
	/// </summary>
	internal abstract class Assistant<TAction>
		: PluginHelper<TAction> where TAction : InputAction
	{
		#region Private

		#endregion Private

		protected Assistant()
		{
		}

		/// <summary>
		/// Yields null and removes nothing when the id is unknown; otherwise reads the handler
		/// before removing the entry.
		/// </summary>
		public void QuoteStub(int actionId, out InputAction.FireHandler action)
		{
			var stored_action = SelectIcon(actionId);
			if (stored_action == null)
			{
				action = null;
				return;
			}

			action = stored_action.GetFireHandler();
			QuoteStub(actionId);
		}
	}

	/// <summary>
	/// Manager for GPI input actions.<br/>
	/// Handles storage of actions.
	/// </summary>
	internal sealed class ConfigDesigner
		: Assistant<GpiInputAction>
	{
		#region Private

		ConfigDesigner() { }

		#endregion Private
		#region Singleton

		static readonly
			Lazy<ConfigDesigner>
			instance = new Lazy<ConfigDesigner>(() => new ConfigDesigner());

		public static ConfigDesigner QuoteDeployment { get { return instance.Value; } }
		#endregion Singleton
	}
}
