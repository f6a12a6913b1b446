/*
 * Reflects one network interface LED as a read-only SNMP integer at the given OID. It is kept
 * current by DisplayChanged events from the control with the given id.
 */
using PRIRORA.AssignerLib;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Snmp
{
	internal sealed class NicStatusObject : ScalarObject
	{
		public NicStatusObject(ControlId controlId, string oid) : base(new ObjectIdentifier(oid))
		{
			new EventAssignerControl(controlId).DisplayChanged += OnDisplayChanged;
		}

		/// <summary>
		/// Arguments that are not LED values give 1, any LED status other than Off gives 2, and Off
		/// gives 3. The field also starts at 1, before any event arrives.
		/// </summary>
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			var ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null)
			{
				status = 1;
				return;
			}
			status = ledValueEventArgs.LedStatus != LedStatus.Off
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
