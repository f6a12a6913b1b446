/*
 * Keeps one device memory word at a fixed value. The value given at construction is what the
 * editor reports, and a word read from memory that differs from it is written back over with that
 * value; a warning is traced whether or not the write succeeds.
 */
using System.Diagnostics;
using PRIRORA.Severity;


namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Editor for fixed "read only" values that are in device memory
	/// </summary>
	public sealed class AssemblyCollection : MenuSerializer
	{
		private readonly ushort urlSet;
		
		
		public AssemblyCollection( QueueAttribute childHandler, uint sessionPosition, ushort idInstance ) : base( childHandler, sessionPosition ) { urlSet = idInstance; }


		public override ushort ViewDevice
		{
			get { return urlSet; }
		}
		
		
		protected override void DetachCondition( ushort childHandler )
		{
			// A matching word needs no write and no trace.
			if( childHandler == urlSet ) return;

			if( !DeleteActivity() ) Context.Trace.TraceEvent( TraceEventType.Warning, 0, "Unable to correct word at locked address {0}", FormatCondition );
			else Context.Trace.TraceEvent( TraceEventType.Warning, 0, "Corrected word at locked address {0}", FormatCondition );
		}
	}
}
