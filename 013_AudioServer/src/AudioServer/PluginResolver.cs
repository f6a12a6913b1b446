/*
 * Lets a panel pick a format and shows the current one by wrapping a nested assigner function.
 * Input from displays flows from DeviceSerializer.Input to the private BuildAssistant, which hands
 * the chosen Format and a resource-allocation flag to the OptionsStack through CloneView.
 * FreeCondition sends the format id of the stack's IncreasePlugin back to the displays, and
 * ConnectEmulator forwards an input validity to the function.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class PluginResolver
	{
		private readonly OptionsStack multiVersionEntity;
		private readonly DeviceSerializer formatFunction;

		public PluginResolver(string serviceFactory, AssignerRegularity regularity, int format, int port, OptionsStack options) 
		{
			multiVersionEntity = options;
			// Passing this lets the nested function call the private BuildAssistant when input
			// arrives.
			formatFunction = new DeviceSerializer(serviceFactory, regularity, format, port, this);
		}

		private void BuildAssistant(Format viewFormat, bool nameValidatedEntity)
		{
			multiVersionEntity.CloneView(viewFormat, nameValidatedEntity);
		}

		public void FreeCondition()
		{
			// Sends the id of the format the options stack currently holds.
			formatFunction.SendToDisplays(new FormatIdValueEventArgs(Format.GetFormatId(multiVersionEntity.IncreasePlugin)));
		}

		public void ConnectEmulator(InputValidity info)
		{
			// The true argument goes with the validity to the base function's SetInputValidity.
			formatFunction.SetInputValidity(info, true); 
		}
		

		private class DeviceSerializer : AssignerFunction
		{
			private readonly PluginResolver owner;
			public DeviceSerializer(string serviceFactory, AssignerRegularity regularity, int format, int port, PluginResolver resolver)
				: base(serviceFactory, regularity, format, port, DisplayAs.ConsolePathFormat, new FormatIdValueEventArgs(FormatId.NoFormatId), InputValidity.Matching, OutputValidity.Matching, DisplayUnits.Ordinal, LedColourType.Standard, true)
			{
				AddLegends(FunctionLegends);
				owner = resolver;
			}
			private static readonly string[] FunctionLegends = new[] { "Fmt", "Format" };
			
			protected override void Input(ValueEventArgs resource)
			{
				FormatId formatId = null;
				// Defaults to true, so a plain FormatIdValueEventArgs always asks for resources to
				// be allocated.
				bool reallocateResources = true;

				// SetFormatValueEventArgs is tested first so that its AttemptToAllocateDsp flag is
				// used whenever the input is of that type.
				if (resource is SetFormatValueEventArgs)
				{
					var propertyScopes = resource as SetFormatValueEventArgs;
					formatId = propertyScopes.FormatIdValue;
					reallocateResources = propertyScopes.AttemptToAllocateDsp;
				}
				else if (resource is FormatIdValueEventArgs)
				{
					formatId = (resource as FormatIdValueEventArgs).FormatIdValue;
				}

				// Stays null for any other input type and also when the event carries a null id;
				// both cases are only traced.
				if (formatId != null)
				{
					owner.BuildAssistant(Format.FindById(formatId), reallocateResources);
				}
				else
				{
					OptionsStack.queryHeader.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}.", resource.GetType());
				}
			}
		}

		
	}
}
