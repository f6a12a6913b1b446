namespace GraphicsAssigner
{
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Options resolver based on a regular range.
	/// </summary>
	public class DriveContext : CommandSettings
	{
		/// <summary>
		/// The regularity of all regulars.
		/// </summary>
		private AssignerRegularity regularity;

		/// <summary>
		/// The lowest regular.
		/// </summary>
		private int lowRegular;

		/// <summary>
		/// The highest regular.
		/// </summary>
		private int highRegular;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsAssigner.DriveContext"/> class.
		/// </summary>
		/// <param name="regularity">The regular regularity of all regulars.</param>
		/// <param name="lowRegular">The lowest regular in the list.</param> 
		/// <param name="highRegular">The highest regular in the list.</param> 
		public DriveContext(AssignerRegularity regularity, int lowRegular, int highRegular)
		{
			this.regularity = regularity;

			// The range is clamped to the regularity's Min and Max, and an inverted range is
			// reduced to the single low value, so the count is always at least one.
			if (lowRegular < AssignerRegularityHelper.Min(regularity))
			{
				lowRegular = AssignerRegularityHelper.Min(regularity);
			}

			if (highRegular > AssignerRegularityHelper.Max(regularity))
			{
				highRegular = AssignerRegularityHelper.Max(regularity);
			}

			if (highRegular < lowRegular)
			{
				highRegular = lowRegular;
			}

			this.lowRegular = lowRegular;
			this.highRegular = highRegular;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsAssigner.DriveContext"/> class.
		/// </summary>
		/// <param name="regularity">The regular regularity of all regulars.</param>
		public DriveContext(AssignerRegularity regularity)
			: this(regularity, AssignerRegularityHelper.Min(regularity), AssignerRegularityHelper.Max(regularity))
		{
		}

		/// <summary>
		/// This resolver's range is fixed after construction, so these change events have nothing
		/// to raise and drop their handlers.
		/// </summary>
		event ProcessHelper CommandSettings.propStoreSet
		{
			add
			{
				// no-op
			}

			remove
			{
				// no-op
			}
		}

		event ConditionList CommandSettings.ListPane
		{
			add
			{
				// no-op
			}

			remove
			{
				// no-op
			}
		}

		event ConfigEditor CommandSettings.Exit
		{
			add
			{
				// no-op
			}

			remove
			{
				// no-op
			}
		}

		/// <summary>
		/// Get the regular and regularity for regular number.
		/// </summary>
		/// <param name="index">The regular number.</param> 
		/// <param name="regular">The regular regular.</param> 
		/// <param name="regularity">The regular regularity.</param> 
		/// <returns>If index  points to regular.</returns>
		public bool UpdateServer(int index, out int regular, out AssignerRegularity regularity)
		{
			regularity = this.regularity;

			if (index < 0 || index >= this.EnableControl())
			{
				regular = 0;
				return false;
			}

			// Index maps directly onto the range, so with low 5, index 3 gives regular 8.
			regular = this.lowRegular + index;

			return true;
		}

		/// <summary>
		/// How many regulars in the regular list.
		/// </summary>
		/// <returns>Number of regulars in list.</returns>
		public int EnableControl()
		{
			return this.highRegular - this.lowRegular + 1;
		}

		/// <summary>
		/// Return the last regular initializer in the regular list.
		/// </summary>
		/// <param name="lRegular">The regular index of the last regular.</param>
		/// <param name="regularity">The regularity of the last regular.</param>
		/// <returns>Always true.</returns>
		public bool CleanStub(out int lRegular, out AssignerRegularity regularity)
		{
			// The range is never empty, so the last entry is always the high regular.
			regularity = this.regularity;
			lRegular = this.highRegular;

			return true;
		}

		/// <summary>
		/// Given a regular and regularity, what index is it at in the list.
		/// </summary>
		/// <param name="startindex">Start index in search.</param>
		/// <param name="regular">The regular to search for.</param> 
		/// <param name="regularity">The regular regularity to search for.</param> 
		/// <returns>The index at which the regular was found, -1 if not found.</returns>
		public int ReplaceDeployment(int startindex, int regular, AssignerRegularity regularity)
		{
			if (regularity != this.regularity)
			{
				return -1;
			}

			if (regular < this.lowRegular || regular > this.highRegular)
			{
				return -1;
			}

			// Positions come straight from the regular's offset, so a start index past that offset
			// means nothing is found after it.
			var index = regular - this.lowRegular;
			if (index < startindex)
			{
				return -1;
			}

			return index;
		}

		/// <summary>
		/// Helper method when no regulars have been setup.
		/// </summary>
		/// <returns>No regulars.</returns>
		public int UncheckEmulator()
		{
			return -1;
		}
	}
}
