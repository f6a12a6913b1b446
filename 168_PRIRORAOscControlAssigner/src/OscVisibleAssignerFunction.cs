/*
 * Keeps a local copy of a boolean visibility value beside the inherited assigner function and
 * calls a supplied handler whenever that copy changes.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OscControl.Assigner
{
	internal class OscVisibleAssignerFunction : ReadonlyBoolAssignerFunction
	{
		#region private methodes and properties + events

		private bool m_oscVisible;
		private readonly Action m_oscVisibilityChangedHandler;

		#endregion

		public OscVisibleAssignerFunction(string name,
										  AssignerRegularity regularity,
										  int regular,
										  int index,
										  BoolValueEventArgs initialValue,
										  string[] legends,
										  Action oscVisibilityChangedHandler) :
			base(name, regularity, regular, index, initialValue, legends)
		{
			// Assigned before OscVisible so the setter can call it; the field starts false, so
			// construction fires the handler only for a true initial value.
			m_oscVisibilityChangedHandler = oscVisibilityChangedHandler;
			OscVisible = initialValue.BoolValue;
		}

		public bool OscVisible
		{
			get { return m_oscVisible; }
			private set
			{
				// Equal values skip the handler, so repeating the same value triggers no
				// notification.
				if (value != m_oscVisible)
				{
					m_oscVisible = value;
					m_oscVisibilityChangedHandler?.Invoke();
				}
			}
		}

		public void SendAndStoreValue(bool value)
		{
			// Passes the value to SendValue first, then updates the local copy.
			SendValue(value);
			OscVisible = value;
		}
	}
}
