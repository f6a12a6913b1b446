/*
 * Prints change-flag statistics for each device. Each DeviceChangeFlag value becomes one row
 * holding the flag's name and that device's count for it, and the rows print as a two-column table
 * under a header line. ControlTokenFactory carries the current device into the Select projection,
 * and ControlToken is the row type. When the third argument is true, the device's counts are reset
 * after its table prints.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SolteRen.Routing;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.DanteDotNet.Routing;

	internal static class SolutionHelper
	{
		#region Static Fields and Constants

		private static readonly Tabulator<ControlToken> outputCollection = new Tabulator<ControlToken>(new ColumnDefinition<ControlToken>("flag", outputCollection => outputCollection.FlagName),
			new ColumnDefinition<ControlToken>("count", outputCollection => outputCollection.Count));

		#endregion

		#region Methods

		public static void PublishLine(IEnumerable<RoutingDevice> outputCollection, bool childWrapper, bool previousLine)
		{
			foreach (RoutingDevice device in outputCollection)
			{
				var controlTokenFactory = new ControlTokenFactory
				{
					outputCollection = device
				};

				// Enum.GetValues returns boxed values, which is why Cast<object> is used. The
				// Select is lazy, so the counts are read only when Tabulate enumerates it, and
				// that happens before the optional reset below.
				IEnumerable<ControlToken> controlTokens = Enum.GetValues(typeof(DeviceChangeFlag)).Cast<object>().Select(controlTokenFactory.PublishLine);

				Console.WriteLine("Statistics for device : " + device.DebugName);
				Console.WriteLine(SolutionHelper.outputCollection.Tabulate(controlTokens, false));

				if (previousLine)
				{
					device.ResetChangeFlagDiagnosticCounts();
				}
			}
		}

		#endregion

		/// <summary>
		/// Row type for the table. FlagName is fixed at construction, and Count is filled by the
		/// factory's object initializer.
		/// </summary>
		private class ControlToken
		{
			#region Fields

			private readonly string outputCollection;

			private uint childWrapper;

			#endregion

			#region Constructors and Destructors

			public ControlToken(string outputCollection)
			{
				this.outputCollection = outputCollection;
			}

			#endregion

			#region Public Properties

			public string FlagName
			{
				get
				{
					return outputCollection;
				}
			}

			public uint Count
			{
				get
				{
					return childWrapper;
				}

				set
				{
					childWrapper = value;
				}
			}

			#endregion
		}

		private sealed class ControlTokenFactory
		{
			public RoutingDevice outputCollection;

			/// <summary>
			/// The argument is a boxed DeviceChangeFlag. Its ToString gives the member name used as
			/// the row label, and the cast back unboxes it for ChangeFlagCount on the captured
			/// device.
			/// </summary>
			internal ControlToken PublishLine(object outputCollection)
			{
				return new ControlToken(outputCollection.ToString())
				{
					Count = this.outputCollection.ChangeFlagCount((DeviceChangeFlag) outputCollection)
				};
			}
		}
	}
}
