/*
 * One shared text generic function starts with an empty value. It is wired to an assigner function
 * under the NetworkDeviceName id, with three filter labels, console storage and no grouping. In
 * the Talberen environment it marks InputValidityA as valid. UpdateHardware only raises
 * FunctionNameChanged, so subscribers react to each value the base class commits.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class PageSiteGroupAttribute : TextGenericFunction
	{
		public PageSiteGroupAttribute()
			: base(new TextValueEventArgs(string.Empty))
		{
			SetFunctions(new TextGenericAssignerFunction(sm_FunctionId, sm_TextFilter, this), new ConsoleStorageGenericStorage(this),
			             new NoGenericGrouping(this));

			var isTalberenCompatibleVersion = TalberenUtils.EnvironmentIsTalberen;
			// Outside the Talberen environment the input validity stays at its default.
			if (!isTalberenCompatibleVersion)
			{
				return;
			}

			GenericAssignerFunction.SetInputValidity(InputValidity.InputValidityA, true);
		}

		/// <summary>
		/// Static fields are initialized before any instance constructor runs, so the constructor
		/// can use these even though they are declared below it.
		/// </summary>
		private static readonly string[] sm_TextFilter = new[]
			{
				"LDEN",
				"LDE Name",
				"Live Dante Expansion device name"
			};

		private static readonly FunctionId sm_FunctionId = new FunctionId("NetworkDeviceName", AssignerRegularity.PlatinumAssignerRegularity, 1, 0);

		protected override void UpdateHardware()
		{
			this.OnFunctionNameChanged();
		}

		public event EventHandler FunctionNameChanged;

		private void OnFunctionNameChanged()
		{
			var handler = FunctionNameChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
