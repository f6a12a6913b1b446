/*
 * Reflects a power-supply LED as a read-only SNMP integer, kept current by DisplayChanged events
 * from its control.
 */
using PRIRORA.AssignerLib;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.LedColourType;
using static PRIRORA.NetworkTypes.LedStatus;

namespace PRIRORA.Snmp
{
	internal sealed class PsuStatusObject : ScalarObject
	{
		public PsuStatusObject(ControlId controlId, string oid) : base(new ObjectIdentifier(oid))
		{
			new EventAssignerControl(controlId).DisplayChanged += OnDisplayChanged;
		}

		/// <summary>
		/// Only a status of exactly On is graded: On and green gives 2, and On in any other colour
		/// gives 3. Everything else gives 1, including non-LED arguments and the state before any
		/// event.
		/// </summary>
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			var ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null || ledValueEventArgs.LedStatus != On)
			{
				status = 1;
				return;
			}
			status = ledValueEventArgs.MainColour == Green
				? 2
				: 3;
		}

		public override ISnmpData Data
		{
			get
			{
				return new Integer32(status);
			}
			set
			{
				throw new AccessFailureException();
			}
		}

		private int status = 1;
	}
}
