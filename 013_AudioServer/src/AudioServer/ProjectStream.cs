/*
 * Enum assigner function for the delay mode, defaulting to Off. Local enum input is turned into a
 * RealValueEventArgs holding the mode's int value and raised through Output. SetValue and
 * UpdatePrepareData carry network-side values and prepare data onto its displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;


namespace AudioServer
{
	/// <summary>
	/// Response and forwarding class for DbSoundscapeDelayModeControl.
	/// </summary>
	internal class ProjectStream : EnumAssignerFunction<DbSoundscapeDelay>
	{
		public event EventHandler<RealValueEventArgs> Output;

		internal ProjectStream(string name, AssignerRegularity regularity, int regular, int displayId) : base(name, regularity, regular, displayId, DbSoundscapeDelay.Off, null)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			// Input that is not enum-valued raises nothing.
			var foo = e as EnumValueEventArgs;
			if (foo == null)
			{
				return; //If we get something other than the expected, ignore it
			}

			// The surface id is kept, so the reply stays tied to the surface that caused it.
			Output?.Invoke(this, new RealValueEventArgs((double)foo.EnumValueAsInt, e.SurfaceId));
		}

		internal void SetValue(int val)
		{
			// Enum.IsDefined filters the int, so an out-of-range value shows nothing rather than
			// an undefined mode.
			if(Enum.IsDefined(typeof(DbSoundscapeDelay), val))
			SendToDisplays(EnumValueEventArgs<DbSoundscapeDelay>.GetEnumValueEventArgs((DbSoundscapeDelay)val));
		}

		internal void UpdatePrepareData(RealPrepareEventArgs prepareEventArgs)
		{
			HelperFunctions.PassOnPrepareData(prepareEventArgs, this, true, true, true, true);
			// After the prepare data is copied onto this function, preparation is run again with
			// it.
			PrepareAgain();
		}
	}
}
