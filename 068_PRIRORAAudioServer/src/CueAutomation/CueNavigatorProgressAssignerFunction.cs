/*
 * Declares a status assigner function shown as a transition label with integer units, allowing
 * input and output, configured entirely through the base constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Remote;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.CueAutomation
{
	internal class CueNavigatorProgressAssignerFunction : AssignerFunction
	{
		public CueNavigatorProgressAssignerFunction(string name,AssignerRegularity regularity,int regular,int index)
			: base(name,regularity,regular,index,DisplayAs.TransitionLabel,null,InputValidity.Can,OutputValidity.Can,DisplayUnits.Integer,LedColourType.None,DisplayPurpose.Status,true)
		{
		}
	}
}
