using System;
using PRIRORA.WelveZo;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using AnalogueInputMode = PRIRORA.WelveZo.AnalogueInputMode;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Controller parameter to facilitate control of the Dante Akio analog input microphone mode.
	/// </summary>
	public class DanteMicModeParameterController : BoolToEnumParameterController<AnalogueInputMode>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionId">Ths IPAS function identifier for the controller.</param>
		/// <param name="autoSection">Represents the hosting context of the controller.</param>
		public DanteMicModeParameterController(FunctionId functionId, AutoSection autoSection) :
			base(new MicModeGenericFunction(functionId, autoSection, BoolToEnumConverter.Instance, AnalogueInputMode.Mic))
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
				// Mic is the "on" state here; this is the inverse of the line-mode converter.
				switch (value)
				{
					case AnalogueInputMode.Mic:
					{
						return true;
					}
					case AnalogueInputMode.Line:
					{
						return false;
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
				// False maps to Line, the opposite of the line-mode converter.
				return status ? AnalogueInputMode.Mic : AnalogueInputMode.Line;
			}
		}

		#region Private Class: MicModeGenericFunction

		/// <summary>
		/// The function can be linked to actions, is grouped under "LinkTo" and is saved with
		/// snapshots.
		/// </summary>
		[ActionLinkable(true), Grouping("LinkTo"), Storage("Snapshot")]
		private sealed class MicModeGenericFunction : EnumParameterControlBoolGenericFunction<AnalogueInputMode>
		{
			/// <summary>
			/// The constructor is given Mic as the initial value, which the converter maps to
			/// true: the input starts in mic mode, as the line mode switch (also given Mic) shows.
			/// </summary>
			public MicModeGenericFunction(FunctionId functionId, AutoSection autoSection, IConvertsBoolToEnum<AnalogueInputMode> converter, AnalogueInputMode offValue)
				: base(functionId, functionNames, autoSection, converter, offValue)
			{
			}

			/// <summary>
			/// The single function name under which this control is exposed.
			/// </summary>
			private static readonly string[] functionNames = new[] { "Mic" };
		}

		#endregion
	}
}
