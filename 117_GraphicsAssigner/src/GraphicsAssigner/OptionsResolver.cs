namespace GraphicsAssigner
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.GraphicsAssignerLib;
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Resolve options.
	/// </summary>
	public class OptionsResolver : CommandSettings
	{
		/// <summary>
		/// List of regular initializer assignments.
		/// </summary>
		protected List<RegularAndRegularity> lockMap;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicsAssigner.OptionsResolver"/> class.
		/// </summary>
		public OptionsResolver()
		{
			this.lockMap = new List<RegularAndRegularity>();
		}

		/// <summary>
		/// Initializes a new instance of the OptionsResolver class with a predefined set of regular initializers.
		/// </summary>
		/// <param name="regulars">The predefined set of regular initializer assignments.</param> 
		public OptionsResolver(List<RegularAndRegularity> regulars)
		{
			this.lockMap = regulars;
		}

		/// <summary>
		/// Initializes a new instance of the OptionsResolver class from a layer configuration object.
		/// </summary>
		/// <param name="layer">Layer configuration object.</param>
		public OptionsResolver(LayerMetadata layer)
		{
			this.DetachView(layer);
		}

		/// <summary>
		/// Gets the regular view for this.
		/// </summary>
		internal List<RegularAndRegularity> DeployReference
		{
			get
			{
				return this.lockMap;
			}
		}

		/// <summary>
		/// Set up the options according to the layer configuration object.
		/// </summary>
		/// <param name="layer">Layer configuration object.</param>
		public void DetachView(LayerMetadata layer)
		{
			// We need to know that we have a partial setup description. So we'll need to
			// create the regular initializers here.  First we create all the regular initializers.
			var regulars = new List<RegularAndRegularity>();

			if (layer.Banks.Any())
			{
				var metadataList = layer.Banks;
				// Sorting by bank number lets the gap check below pad every missing bank in
				// ascending order; the sort reorders the layer's own Banks list.
				metadataList.Sort(ReplaceWindow);

				var nextBankNumber = 1;

				foreach (var metadata in metadataList)
				{
					// Banks numbered zero or below have no slot position, so they are skipped and
					// add no padding.
					if (metadata.BankNumber <= 0)
					{
						continue;
					}

					if (metadata.Regulars == null)
					{
						continue;
					}

					// Missing banks are filled with twelve empty entries each, so bank 4 after
					// bank 1 adds (4 - 2) * 12 = 24 entries before bank 4's own twelve.
					if (nextBankNumber < metadata.BankNumber)
					{
						for (var index = (metadata.BankNumber - nextBankNumber) * 12; index > 0; index--)
						{
							regulars.Add(new RegularAndRegularity(AssignerRegularity.allowComms, 0));
						}
					}

					// Each bank takes exactly twelve slots: extra regulars past twelve are dropped
					// and short banks are padded.
					for (var regularIndex = 0; regularIndex < 12; regularIndex++)
					{
						if (regularIndex < metadata.Regulars.Count)
						{
							regulars.Add(metadata.Regulars[regularIndex]);
						}
						else
						{
							// If this setup description omits highest regulars in bank, still need regular initializers.
							regulars.Add(new RegularAndRegularity(AssignerRegularity.allowComms, 0));
						}
					}

					// A repeated bank number leaves nextBankNumber ahead of it, so no padding is
					// added and its twelve entries follow the earlier copy.
					nextBankNumber = metadata.BankNumber + 1;
				}
			}

			this.lockMap = regulars;

			// An end index of -1 tells listeners that the whole list from index 0 changed.
			this.EditSolution(0, -1);
		}

		/// <summary>
		/// Set up the options according to the list of regular initializers.
		/// </summary>
		/// <param name="regulars">List of regular initializer assignments.</param>
		public void EnableAspect(List<RegularAndRegularity> regulars)
		{
			// The caller's list is copied, so later changes to it do not reach this resolver; a
			// null list gives an empty one.
			var localRegularList = new List<RegularAndRegularity>();

			if (regulars != null)
			{
				localRegularList.AddRange(regulars);
			}

			this.lockMap = localRegularList;

			this.EditSolution(0, -1);
		}

		/// <summary>
		/// Overwrite a section of one regular list with another regular list.
		/// </summary>
		/// <param name="destinationList">The regular list to have values overwritten.</param> 
		/// <param name="registerId">The offset for overwriting.</param> 
		/// <param name="sourceList">The regular list that has values to overwrite with.</param> 
		internal static void EnableAspect(List<RegularAndRegularity> destinationList, int registerId, List<RegularAndRegularity> sourceList)
		{
			// Entries that would fall past the end of the destination are dropped, and the
			// destination never grows.
			for (var i = 0; i < sourceList.Count; i++)
			{
				if ((i + registerId) < destinationList.Count)
				{
					destinationList[i + registerId] = sourceList[i];
				}
			}
		}

		/// <summary>
		/// Remove regulars from list by reset to zero.
		/// </summary>
		/// <param name="regulars">The regular list to replace values.</param> 
		/// <param name="indices">The indices of the list to replace.</param> 
		internal static void UpdatePath(List<RegularAndRegularity> regulars, List<int> indices)
		{
			foreach (var i in indices)
			{
				// Indices at or past the end are ignored; a negative index is not checked and
				// throws.
				if (i < regulars.Count)
				{
					regulars[i] = new RegularAndRegularity(AssignerRegularity.allowComms, 0);
				}
			}
		}

		/// <summary>
		/// Remove regulars from list by reset to zero.
		/// </summary>
		/// <param name="indices">The indices of the list to replace.</param> 
		internal void UpdatePath(List<int> indices)
		{
			UpdatePath(this.lockMap, indices);
		}

		/// <summary>
		/// Move the regular at end index to start index in a regular list.
		/// </summary>
		/// <param name="regulars">A regular list.</param> 
		/// <param name="startIndex">The index to move the regular to.</param> 
		/// <param name="endIndex">The index of the regular to move.</param> 
		internal static void JoinXmlFile(List<RegularAndRegularity> regulars, int startIndex, int endIndex)
		{
			// Once the item is removed the list is one shorter, so a target equal to the new count
			// appends it at the end; any other out-of-range target drops the item.
			if (endIndex >= 0 && endIndex < regulars.Count)
			{
				var toMove = regulars[endIndex];
				regulars.RemoveAt(endIndex);

				if (startIndex >= 0 && startIndex < regulars.Count)
				{
					regulars.Insert(startIndex, toMove);
				}
				else
				{
					if (startIndex >= 0 && startIndex == regulars.Count)
					{
						regulars.Add(toMove);
					}
				}
			}
		}

		/// <summary>
		/// Move regular from end index to start index in regular list.
		/// </summary>
		/// <param name="startIndex">First index.</param> 
		/// <param name="endIndex">Second index.</param> 
		public void JoinXmlFile(int startIndex, int endIndex)
		{
			JoinXmlFile(this.lockMap, startIndex, endIndex);

			// The change starts at the lower of the two positions and reaches to the end of the
			// list, so listeners get that index with -1.
			if (startIndex < endIndex)
			{
				this.EditSolution(startIndex, -1);
			}
			else
			{
				this.EditSolution(endIndex, -1);
			}
		}

		/// <summary>
		/// Set up options from given regular list.
		/// </summary>
		/// <param name="registerId">The list register to start placing at.</param> 
		/// <param name="fontRegularList">A list of regulars.</param> 
		public void EnableAspect(int registerId, List<RegularAndRegularity> fontRegularList)
		{
			EnableAspect(this.lockMap, registerId, fontRegularList);

			// The reported end is one past the last written slot, even where the writes were cut
			// short at the end of the list.
			this.EditSolution(registerId, registerId + fontRegularList.Count);
		}

		/// <summary>
		/// Set up options from given setup description bank configuration.
		/// </summary>
		/// <param name="bank">The setup description bank configuration object.</param>
		public void CloneAddin(BankMetadata bank)
		{
			// Bank numbers start at 1, so bank 3 starts at slot (3 - 1) * 12 = 24.
			this.EnableAspect((bank.BankNumber - 1) * 12, bank.Regulars);
		}

		/// <summary>
		/// The property store set event.
		/// </summary>
		public event ProcessHelper propStoreSet;

		/// <summary>
		/// Helper to cause event when regular list is set.
		/// </summary>
		/// <param name="startIndex">The start index of changed regular positions.</param> 
		/// <param name="endIndex">The end index of changed regular positions.</param> 
		protected void EditSolution(int startIndex, int endIndex)
		{
			if (this.propStoreSet != null)
			{
				this.propStoreSet(startIndex, endIndex);
			}
		}

		/// <summary>
		/// Set up the list regular initializer assignments according to high and
		/// low regular.
		/// </summary>
		/// <param name="regularity">Regular.</param>
		/// <param name="regular">The number of regular per bank (default 12).</param>
		public void SelectDirectory(AssignerRegularity regularity, int regular = 12)
		{
			// The full Min to Max range for the regularity is appended after any existing entries,
			// then padded out to a whole bank.
			this.RemoveAssembly(AssignerRegularityHelper.Min(regularity), AssignerRegularityHelper.Max(regularity), regularity);

			if (regular > 0)
			{
				this.NavigateDirectory(regular);
			}
		}

		/// <summary>
		/// Set up the regular initializers for regulars according to high and low.
		/// </summary>
		/// <param name="lowRegularV">Low regular.</param>
		/// <param name="highRegularV">High regular.</param>
		/// <param name="regularity">Value regularity.</param>
		public void RemoveAssembly(int lowRegularV, int highRegularV, AssignerRegularity regularity)
		{
			// Both ends are inclusive, so 1 to 12 adds twelve entries; a high value below the low
			// one adds none.
			for (var regularIndex = lowRegularV; regularIndex <= highRegularV; regularIndex++)
			{
				this.lockMap.Add(new RegularAndRegularity(regularity, regularIndex));
			}
		}

		/// <summary>
		/// Set up the regular initializer to given value.
		/// </summary>
		/// <param name="item">Regular and regularity.</param>
		public void RemoveAssembly(RegularAndRegularity item)
		{
			this.lockMap.Add(item);
		}

		/// <summary>
		/// Set up regular list assignment from another regular list.
		/// </summary>
		/// <param name="regulars">List of regular and regularity assignments.</param>
		public void RemoveAssembly(IList<RegularAndRegularity> regulars)
		{
			this.lockMap.AddRange(regulars);
		}

		/// <summary>
		/// Set up the regular initializer of given regularity.
		/// </summary>
		/// <param name="indexList">List of indices.</param>
		/// <param name="regularity">The value regularity.</param>
		public void RemoveAssembly(List<int> indexList, AssignerRegularity regularity)
		{
			foreach (var index in indexList)
			{
				this.lockMap.Add(new RegularAndRegularity(regularity, index));
			}
		}

		/// <summary>
		/// Generate the regular initializers up till start point.
		/// </summary>
		/// <param name="startIndex">The start index.</param>
		private void ConnectTreeNode(int startIndex)
		{
			for (var i = 0; i < startIndex; i++)
			{
				this.lockMap.Add(new RegularAndRegularity(AssignerRegularity.allowComms, 0));
			}
		}

		/// <summary>
		/// If no regular initializers will fall onto last bank, pad till end of that bank.
		/// </summary>
		/// <param name="regular">The number of regular in a bank.</param>
		public void NavigateDirectory(int regular = 12)
		{
			// With 26 entries and twelve per bank, 26 % 12 = 2, so ten empty entries bring the
			// list to 36; a zero bank size throws.
			var count = this.lockMap.Count % regular;
			if (count > 0)
			{
				this.ConnectTreeNode(regular - count);
			}
		}

		/// <summary>
		/// Get the regular and regularity for regular number.
		/// </summary>
		/// <param name="index">The regular number.</param> 
		/// <param name="regular">The regular number.</param> 
		/// <param name="regularity">The regular regularity.</param> 
		/// <returns>If index  points to regular.</returns>
		public bool UpdateServer(int index, out int regular, out AssignerRegularity regularity)
		{
			var sessionRegularList = this.lockMap;

			if (index >= 0 && index < sessionRegularList.Count)
			{
				regular = sessionRegularList[index].Regular;
				regularity = sessionRegularList[index].Regularity;
				return true;
			}

			regular = 0;
			regularity = AssignerRegularity.allowComms;
			return false;
		}

		/// <summary>
		/// How many regulars in the regular list.
		/// </summary>
		/// <returns>Number of regulars in list.</returns>
		public int EnableControl()
		{
			var sessionRegularList = this.lockMap;
			return sessionRegularList.Count;
		}

		/// <summary>
		/// Return the last regular initializer in the regular list.
		/// </summary>
		/// <param name="lRegular">The regular index of the last regular.</param>
		/// <param name="regularity">The regularity of the last regular.</param>
		/// <returns>If list is not empty.</returns>
		public bool CleanStub(out int lRegular, out AssignerRegularity regularity)
		{
			var sessionRegularList = this.lockMap;
			var count = sessionRegularList.Count;
			if (count > 0)
			{
				lRegular = sessionRegularList[count - 1].Regular;
				regularity = sessionRegularList[count - 1].Regularity;
				return true;
			}

			lRegular = 0;
			regularity = AssignerRegularity.allowComms;
			return false;
		}

		/// <summary>
		/// Given a regular and regularity, what index is it at in the list.
		/// </summary>
		/// <param name="startIndex">Start index in search.</param>
		/// <param name="regular">The regular to search for.</param> 
		/// <param name="regularity">The regular regularity to search for.</param> 
		/// <returns>The index at which the regular was found, -1 if not found.</returns>
		public int ReplaceDeployment(int startIndex, int regular, AssignerRegularity regularity)
		{
			var sessionRegularList = this.lockMap;

			// This is a linear scan from startIndex, and it returns the first entry whose regular
			// and regularity both match.
			for (var index = startIndex; index < sessionRegularList.Count; index++)
			{
				if (sessionRegularList[index].Regular == regular)
				{
					if (sessionRegularList[index].Regularity == regularity)
					{
						return index;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Helper method when no regulars have been setup.
		/// </summary>
		/// <returns>No regulars.</returns>
		public int UncheckEmulator()
		{
			return -1;
		}

		/// <summary>
		/// These interface events have no backing store, so handlers added here are never called.
		/// </summary>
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
		/// Orders banks by ascending bank number, for the sort in DetachView.
		/// </summary>
		private static int ReplaceWindow(BankMetadata item1, BankMetadata item2)
		{
			if (item1.BankNumber < item2.BankNumber)
			{
				return -1;
			}
			else
			{
				if (item1.BankNumber == item2.BankNumber)
				{
					return 0;
				}
			}

			return 1;
		}
	}
}
