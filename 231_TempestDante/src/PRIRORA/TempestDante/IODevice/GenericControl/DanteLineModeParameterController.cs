using System;
using PRIRORA.WelveZo;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using AnalogueInputMode = PRIRORA.WelveZo.AnalogueInputMode;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Controller parameter to facilitate control of the Dante Akio analog input line mode.
	/// </summary>
	public class DanteLineModeParameterController : BoolToEnumParameterController<AnalogueInputMode>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionId">Ths IPAS function identifier for the controller.</param>
		/// <param name="autoSection">Represents the hosting context of the controller.</param>
		public DanteLineModeParameterController(FunctionId functionId, AutoSection autoSection) :
			base(new LineModeGenericFunction(functionId, autoSection, BoolToEnumConverter.Instance, AnalogueInputMode.Mic))
		{
		}

		/// <summary>
		/// Converter between Boolean values and <see cref="AnalogueInputMode"/> values.
		/// </summary>
		public class BoolToEnumConverter : IConvertsBoolToEnum<AnalogueInputMode>
		{
			/// <summary>
			/// Stateless, so one shared instance serves every controller.
			/// </summary>
			private static readonly BoolToEnumConverter instance = new BoolToEnumConverter();

			/// <summary>
			/// <see cref="BoolToEnumConverter"/> singleton instance.
			/// </summary>
			public static BoolToEnumConverter Instance => instance;

			/// <summary>
			/// Converts the supplied <see cref="AnalogueInputMode"/> value to a Boolean value.
			/// </summary>
			/// <param name="value">The value to convert.</param>
			/// <returns>The Boolean value equal to the supplied <see cref="AnalogueInputMode"/> value.</returns>
			/// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="value"/> 
			/// is not <see cref="AnalogueInputMode.Mic"/> or <see cref="AnalogueInputMode.Line"/>.</exception>
			bool IConvertsBoolToEnum<AnalogueInputMode>.ToBool(AnalogueInputMode value)
			{
				// Line is the "on" state here; this is the inverse of the mic-mode converter.
				switch (value)
				{
					case AnalogueInputMode.Mic:
					{
						return false;
					}
					case AnalogueInputMode.Line:
					{
						return true;
					}
					default:
					{
						// Any mode other than Mic or Line cannot be shown as a Boolean and is
						// rejected.
						throw new ArgumentOutOfRangeException("value");
					}
				}
			}

			/// <summary>
			/// Converts the supplied Boolean value to a <see cref="AnalogueInputMode"/> value.
			/// </summary>
			/// <param name="status">The value to convert.</param>
			/// <returns>The <see cref="AnalogueInputMode"/> value equal to the supplied Boolean value.</returns>
			AnalogueInputMode IConvertsBoolToEnum<AnalogueInputMode>.ToEnum(bool status)
			{
				// False maps back to Mic, matching the Mic off value passed by the constructor.
				return status ? AnalogueInputMode.Line : AnalogueInputMode.Mic;
			}
		}

		#region Private Class: LineModeGenericFunction

		/// <summary>
		/// The function can be linked to actions, is grouped under "LinkTo" and is saved with
		/// snapshots.
		/// </summary>
		[ActionLinkable(true), Grouping("LinkTo"), Storage("Snapshot")]
		private sealed class LineModeGenericFunction : EnumParameterControlBoolGenericFunction<AnalogueInputMode>
		{
			public LineModeGenericFunction(FunctionId functionId, AutoSection autoSection, IConvertsBoolToEnum<AnalogueInputMode> converter, AnalogueInputMode offValue)
				: base(functionId, functionNames, autoSection, converter, offValue)
			{
			}

			/// <summary>
			/// The single function name under which this control is exposed.
			/// </summary>
			private static readonly string[] functionNames = new[] { "Line" };
		}

		#endregion
	}
}
