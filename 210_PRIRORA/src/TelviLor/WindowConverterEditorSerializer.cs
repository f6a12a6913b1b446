/*
 * Assigner function whose constructor forwards its four arguments to the base and fixes every
 * other setting: display format, 12-bit input and output validity, no units, LED off and a null
 * value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
	class WindowConverterEditorSerializer : AssignerFunction
	{
		public WindowConverterEditorSerializer(string parentUri, AssignerRegularity cancelAvailable, int containerDisposed, int sessionPosition) : base(parentUri, cancelAvailable, containerDisposed, sessionPosition, DisplayAs.DA_SIGNED_5P4E_UINT_9I, (ValueEventArgs)null, InputValidity.IV_12BIT, OutputValidity.OV_12BIT, DisplayUnits.DU_NO_UNUTS, LedColourType.OFF, true)
		{
		}
	}
}
