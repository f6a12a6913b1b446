namespace PRIRORA.Assigner
{
	using AssignerLib;
	using NetworkTypes;

	/// <summary>
	/// Class PictureProviderConditionSet.
	/// </summary>
	internal class TeltanexProviderConditionSet : AssignerFunction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TeltanexProviderConditionSet"/> class.
		/// </summary>
		internal TeltanexProviderConditionSet()
			: base(CommonFunctionIds.NoFunctionId, DisplayAs.ConditionSet, null, InputValidity.NotValid, OutputValidity.NotValid)
		{
		}
		#region AssignerFunction Members

		/// <summary>
		/// Receives input from a surface and/or local appcode.
		/// </summary>
		/// <param name="e">ValueEventArgs to be input.</param>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// Collate the value data in the prepare data.
		/// </summary>
		/// <remarks>
		/// <para>Derived classes should override this method, and call the base before collating their own data.</para>
		/// </remarks>
		protected override void CollatePrepareData()
		{
			base.CollatePrepareData();
			// Touch state is cleared after the base copies it, so this function never reports
			// touches to the surfaces.
			ResetTouch(PrepareData);
		}
	}
}
