namespace PRIRORA.AssignerLib
{
	using NetworkTypes;

	/// <summary>
	/// A class for an <see cref="AssignerFunction"/> that takes a <see cref="TextValueEventArgs"/> on its <see cref="AssignerFunction.Input"/> and displays it.
	/// </summary>
	/// <remarks>
	/// <para>The control is a display-only control, and does not accept input.</para>
	/// </remarks>
	public class StringDisplayAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="functionId">Assigner function identifier.</param>
		/// <param name="initialValue">The text to be initially displayed.</param>
		/// <param name="legends">The legends associated with the control.</param>
		public StringDisplayAssignerFunction(FunctionId functionId, TextValueEventArgs initialValue = null, string[] legends = null)
			: base(functionId, DisplayAs.String, initialValue, InputValidity.NotValid)
		{
			// A null array adds no legends, and more can be added later.
			if (legends != null) AddLegends(legends);
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="initialValue">The text to be initially displayed.</param>
		/// <param name="legends">The legends associated with the control.</param>
		public StringDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TextValueEventArgs initialValue = null, string[] legends = null)
			: this(new FunctionId(name, regularity, regular, index), initialValue, legends)
		{
		}

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.ValueEventArgs"/>.</param>
		/// <remarks>
		/// <para>The control has <see cref="InputValidity.NotValid"/>, so this method has no effect.</para>
		/// </remarks>
		protected internal override void Input(ValueEventArgs e)
		{
			// Do nothing!
		}
	}
}
