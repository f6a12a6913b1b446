namespace PRIRORA.AssignerLib
{
	using UtilsLib;
	using NetworkTypes;

	/// <summary>
	/// A class for <see cref="DisableableAssignerFunction"/> that takes <see cref="NetworkTypes.IntValueEventArgs"/> on its <see cref="Input"/>.
	/// </summary>
	/// <remarks>
	/// <para>The control is readonly and does not accept input.</para>
	/// <para>The control is special in that the value is posted by appcode by calling <see cref="SendValue"/>. It does not care, and does not track, the value.</para>
	/// </remarks>
	public class ReadonlyIntAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="initialValue">The initial value.</param>
		/// <param name="baseColour"><see cref="LedColourType"/> to use.</param>
		/// <param name="legends">An array of legends, in ascending order as per <see cref="EventSwitchArrayAssignerFunction"/>, with the first element representing 0x00. If the array length is 1 then a standard <see cref="DisplayAs.Container"/> type is assumed for Surface Applications.</param>
		public ReadonlyIntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, int initialValue, LedColourType baseColour = LedColourType.Default, string[] legends = null)
			: base(name, regularity, regular, index, DisplayAs.Container, new IntValueEventArgs(initialValue), InputValidity.NotValid, baseColour: baseColour)
		{
			// A null array adds no legends. A single legend keeps the Container presentation, as
			// described above.
			if (legends != null) AddLegends(legends);
		}

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.ValueEventArgs"/>.</param>
		/// <remarks>
		/// <para>The control has <see cref="InputValidity.NotValid"/>, so this method has no effect. Values are posted by using <see cref="SendValue"/>.</para>
		/// </remarks>
		protected internal override void Input(ValueEventArgs e)
		{
			// Do nothing!
		}

		/// <summary>
		/// Sends the value to be displayed, and posts it to the Gateway and to any local appcode.
		/// </summary>
		/// <param name="newValue">The value to be displayed.</param>
		public void SendValue(int newValue)
		{
			// The value is not stored; each call sends the given number as it is.
			SendToDisplays(new IntValueEventArgs(newValue));
		}
	}
}
