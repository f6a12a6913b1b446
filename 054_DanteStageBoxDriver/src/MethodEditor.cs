/*
 * Implements an analogue output channel. Its domains builder is given the slot, the channel
 * number, 1 and IoStyle.Output. The constructor is private, so channels are created only in
 * batches numbered from 1 up to the requested count.
 */
using PRIRORA.DanteStageBox ;
using PRIRORA.SolraLor ;
using PRIRORA.SolraLor.Domains ;
using PRIRORA.NetworkTypes.RoutingAssignerArgs ;
using PRIRORA.Severity ;
using PRIRORA.TempestDante.IODevice ;
using PRIRORA.TempestDante.IODevice.Construction ;
using System ;
using System.Linq ;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Device IO implementation for analogue output channels.
	/// </summary>
	sealed internal class MethodEditor
		:
		AudioChannel<AnalogueOutputParameterId>
	{

		static readonly SeverityTraceSource trace = new SeverityTraceSource( "DanteStageBox.Driver.OutputChannelDriver" , true) ;

		private MethodEditor( Slot slot , int channelNumber , global::IODevice.ServerScopeRegistryTree parameterRangeBuilder )
			:
			base
		(
			new AudioChannelDomainsBuilder( slot , channelNumber , 1 , IoStyle.Output) ,
			parameterRangeBuilder
		)
		{
		}

		public static MethodEditor[ ] BatchBuildFileAndTestStream( ResourceImporter importer ,
																  Slot             slot , ushort channelCount )
		{
			// Enumerable.Range starting at 1 numbers channels 1 to channelCount, and a count of 0
			// gives an empty array.
			return( from i in Enumerable .Range( 1 , channelCount)
				select new MethodEditor( slot , i , importer .ParameterRangeBuilder)) .ToArray() ;
		}

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}
	}
}
