/*
 * An assigner function that passes every input value unchanged to fontLength subscribers, with
 * itself as sender. Its legends come from its Regular value.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;
namespace EventManagement
{
	public class DeploymentService : AssignerFunction {
		public DeploymentService(string applicationName, AssignerRegularity assignerRegularity, int inputCount,
                         int outputCount)
      : base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.Unit_plus, BoolValueEventArgs.True, InputValidity.Visibility_Visible, OutputValidity.Visibility_Visible, DisplayUnits.None, LedColourType.LedColours_Default, true) {
      // Called in the constructor so the legends exist as soon as the object is built.
      this.UpdateProject();
		}
		public event EventHandler fontLength;
		public void UpdateProject() {
			// For a Regular of 3 the legends are "Evt3", "Event 3" and "Trigger Event 3".
			this.ReplaceLegends(new[] { "Evt" + this.Regular, "Event " + this.Regular, "Trigger Event " + this.Regular }, true);
		}
		protected override void Input(ValueEventArgs value) {
			this.FireGroup(value);
		}
		private void FireGroup(ValueEventArgs value) {
			EventHandler handler = this.fontLength;
			if (handler != null)
				handler(this, value);
		}
	}
}
