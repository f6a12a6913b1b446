/*
 * Two output-only functions publish a primary port driver's device type to displays as an integer.
 * One follows the configured type and the other the detected type. Each subscribes to the matching
 * change event on the driver and then calls UpdateOutput once, so displays get a value before any
 * change happens. Only the configured-type function changes output validity, and it sends no value
 * when no specific type is configured.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// Function to report valid configured blacklight port modes for the local system to the UDE.
	/// </summary>
	internal class MenuProvider : OutputOnlyAssignerFunction
	{
		public MenuProvider(
			FunctionId functionId,
			PrimaryBlacklightPortDriver blacklightPortDriver)
			: base(functionId, DisplayAs.TextList, null)
		{
			PriroraAssert.Assert(functionId != null, "functionId != null");
			PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

			m_blacklightPortDriver = blacklightPortDriver;
			// The anonymous delegate is not stored, so this subscription can never be removed and
			// the driver's event keeps this function referenced.
			m_blacklightPortDriver.ConfiguredDeviceTypeChanged += delegate { UpdateOutput(); };
			UpdateOutput();
		}

		private void UpdateOutput()
		{
			var configuredDeviceType = m_blacklightPortDriver.ConfiguredDeviceType;
			// A null or Auto type only marks the output ValidInAutoMode and sends nothing. Any
			// other type, for example a concrete configured type, marks it Good and sends the
			// enum's integer value.
			if (configuredDeviceType.HasValue && configuredDeviceType != BlacklightDeviceType.Auto)
			{
				SetOutputValidity(OutputValidity.Good, true);
				SendToDisplays(new IntValueEventArgs((int)configuredDeviceType.Value));
			}
			else
			{
				SetOutputValidity(OutputValidity.ValidInAutoMode, true);
			}
		}

		#region Private Members

		private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;

		#endregion
	}

	/// <summary>
	/// Function to report the detected blacklight port device type for the local system to the UDE.
	/// </summary>
	internal class ActivityCollection : OutputOnlyAssignerFunction
	{
		public ActivityCollection(
			FunctionId functionId,
			PrimaryBlacklightPortDriver blacklightPortDriver)
			: base(functionId, DisplayAs.TextList, null)
		{
			PriroraAssert.Assert(functionId != null, "functionId != null");
			PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

			m_blacklightPortDriver = blacklightPortDriver;
			m_blacklightPortDriver.DetectedDeviceTypeChanged += delegate { UpdateOutput(); };
			UpdateOutput();
		}

		private void UpdateOutput()
		{
			// Sends on every call, including the first one from the constructor, and never changes
			// output validity.
			SendToDisplays(new IntValueEventArgs((int)m_blacklightPortDriver.DetectedDeviceType));
		}

		#region Private Members

		private readonly PrimaryBlacklightPortDriver m_blacklightPortDriver;

		#endregion
	}
}
