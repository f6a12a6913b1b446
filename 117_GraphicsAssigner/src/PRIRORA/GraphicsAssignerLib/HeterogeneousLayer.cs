using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Looks like the bank system of XE, can be accessed in any order.
    /// Uses a list which includes empty spots for regulars which do not
    /// belong to a bank.
    /// </summary>
    public class HeterogeneousLayer : IAssignerLayer
    {
        #region PRIVATE MEMBERS

        /// <summary>
        /// One entry per strip position. Unused slots hold RegularAndRegularity.Empty, so a
        /// position keeps its index when its neighbours are cleared or moved.
        /// </summary>
        private List<RegularAndRegularity> regulars;

        #endregion PRIVATE MEMBERS

        #region CONSTRUCTORS

        public HeterogeneousLayer()
        {
            Regulars = new List<RegularAndRegularity>();
        }

        public HeterogeneousLayer(List<RegularAndRegularity> regulars)
        {
            // The list is stored by reference, not copied, so later edits through this layer also
            // change the caller's list.
            Regulars = regulars;
        }

        public HeterogeneousLayer(LayerMetadata metadata)
        {
            this.SetFromMetadata(metadata);
        }
        #endregion

        #region INTERNAL METHODS
        /// <summary>
        /// Returns the internal list of RegularAndRegularity
        /// </summary>
        internal List<RegularAndRegularity> Regulars
        {
            get { return regulars; }
            private set { regulars = value; }
        }

        /// <summary>
        /// Copies source into target starting at startIndex, one position at a time. Entries that
        /// would land past the end of target are dropped, so target never grows. For example, with
        /// a target of 24, a startIndex of 20 and a source of 6, only four entries are written.
        /// </summary>
        internal static void OverwriteAt(List<RegularAndRegularity> target, int startIndex, List<RegularAndRegularity> source)
        {
            for (int j = 0; j < source.Count; j++)
            {
                if (j + startIndex < target.Count)
                    target[j + startIndex] = source[j];
            }
        }

        internal static void SetEmpty(List<RegularAndRegularity> target, List<int> indexes)
        {
            foreach (int name in indexes)
            {
                // Indexes at or past the end of the list are skipped rather than extending it.
                if (name < target.Count)
                    target[name] = RegularAndRegularity.Empty;
            }
        }

        internal void SetEmpty(List<int> indexes)
        {
            SetEmpty(regulars, indexes);
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Adds the information in a <see cref="LayerMetadata"/> 
        /// </summary>
        /// <param name="metadata"></param>
        public void SetFromMetadata(LayerMetadata metadata)
        {
            List<RegularAndRegularity> regulars = new List<RegularAndRegularity>();
            // The sort reorders the caller's metadata.Banks list in place. Banks whose BankRegular
            // is zero or less, or whose Regulars list is null, are skipped and contribute no
            // slots. With no banks at all, the layer becomes empty.
            if (metadata.Banks.Count > 0)
            {
                // sort the banks by the regular number
                metadata.Banks.Sort(
                    delegate(BankMetadata bank1, BankMetadata bank2)
                    {
                        if (bank1.BankRegular < bank2.BankRegular)
                            return -1;
                        else if (bank1.BankRegular == bank2.BankRegular)
                            return 0;
                        else
                            return 1;
                    }
                    );
                // the current regular is 1 (first regular)
                int currentRegular = 1;
                // add each bank's regulars
                foreach (BankMetadata bank in metadata.Banks)
                {
                    // bank with at least one regular in it
                    if (bank.BankRegular > 0 && bank.Regulars != null)
                    {
                        // add empty regulars until the current regular value 
                        // matches that of the first regular of this bank
                        if (currentRegular < bank.BankRegular)
                        {
                            // Each skipped bank number adds one bank of 12 empty slots. For
                            // example, if currentRegular is 1 and BankRegular is 3, 24 empties are
                            // added, so bank 3 starts at index 24.
                            for (int i = 0; i < (bank.BankRegular - currentRegular) * 12; ++i)
                            {
                                regulars.Add(RegularAndRegularity.Empty);
                            }
                        }
                        // add the regulars of this bank
                        for (int i = 0; i < 12; ++i)
                        {
                            // A bank always takes exactly 12 slots: a shorter list is padded with
                            // empties, and entries past the twelfth are ignored.
                            if (i < bank.Regulars.Count)
                                regulars.Add(bank.Regulars[i]);
                            else
                                regulars.Add(RegularAndRegularity.Empty);
                        }
                        // set the current regular according to this bank
                        currentRegular = bank.BankRegular + 1;
                    }
                }
            }
            // The list is built separately and assigned in one step, so readers never see a
            // half-built layer.
            Regulars = regulars;
            // The range (0, -1) is what every whole-layer replacement in this class reports.
            FireChange(0, -1);
        }
        
        /// <summary>
        /// Sets (overwrites) the regulars list in this layer from the beginning.
        /// </summary>
		/// <param name="regulars">list to overwrite with</param>
		public void SetRegulars(List<RegularAndRegularity> regulars)
		{
            List<RegularAndRegularity> copiedRegulars = new List<RegularAndRegularity>();
            // in case NULL is given!!
            if (regulars != null)
            {
                // The caller's list is copied, so later changes to it do not affect this layer. A
                // null list gives an empty layer.
                copiedRegulars.AddRange(regulars);
            }
            Regulars = copiedRegulars;
			FireChange(0, -1);
		}

        public void SetRegulars(int index, List<RegularAndRegularity> regulars)
        {
            // Entries that would fall past the end are dropped by OverwriteAt, but the reported
            // range still spans index to index + regulars.Count.
            OverwriteAt(this.regulars, index, regulars);
            FireChange(index, index + regulars.Count);
        }

        /// <summary>
        /// Move one or a group of regulars from the source to the destination. Fill the
		/// vacated positions with empties
        /// </summary>
        /// <param name="destinationIndex">The index into this layer where the regulars will be moved.</param>
		/// <param name="actualPathRegularAndRegularityList">The regulars and regularities to be moved</param>
		/// <param name="draggedPathRegulars">The regulars of the group that were dragged. The corresponding positions must be empties.</param>
        /// <param name="moveMode">The move mode (Replace or Insert)</param>
		public void MoveRegulars(int destinationIndex, List<RegularAndRegularity> actualPathRegularAndRegularityList, List<int> draggedPathRegulars, int moveMode = 0)
		{
			// Entries displaced from the destination range, read before any slot is written.
			// Destination slots that are themselves being moved are left out.
			List<RegularAndRegularity> displaced = new List<RegularAndRegularity>();
			if (moveMode == 1)
			{
				for (int i = 0; i < draggedPathRegulars.Count; i++)
				{
					if (!draggedPathRegulars.Contains(destinationIndex + i + 1))
						displaced.Add(this.regulars[destinationIndex + i]);
				}
			}
			int nextDisplaced = 0;
			for (int i = 0; i < draggedPathRegulars.Count; i++)
            {
                // The dragged regulars are 1-based positions, hence the - 1.
                int regular = draggedPathRegulars[i];
                // Mode 1 puts the displaced destination entries, in order, into the vacated source
                // slots outside the destination range. Every other mode clears the source slot to empty.
                if (moveMode == 1)
                {
                    int source = regular - 1;
                    if (source < destinationIndex || source >= destinationIndex + draggedPathRegulars.Count)
                        this.regulars[source] = displaced[nextDisplaced++];
                }
                else
                {
                    this.regulars[regular - 1] = RegularAndRegularity.Empty;
                }
            }
			// Sources are vacated before the insert, so their indexes refer to the list before
			// anything shifts. In mode 2 the existing entries are pushed aside instead of being
			// overwritten.
			if (moveMode == 2)
			{
				InsertEmpties(destinationIndex, actualPathRegularAndRegularityList.Count);
			}
			OverwriteAt(regulars, destinationIndex, actualPathRegularAndRegularityList);
            FireChange(0, -1);
		}

		/// <summary>
		/// Keeps the list length where possible. For each empty inserted at insertIndex, one
		/// existing empty is removed, searched for first from the insertion point forward and then
		/// backward. For example, a 24-slot list with two empties left stays at 24 slots after
		/// inserting 2. If no empty is found, the list grows by one.
		/// </summary>
		private void InsertEmpties(int insertIndex, int count = 1)
		{
			// The work is done on a copy, and Regulars is swapped in only at the end.
			List<RegularAndRegularity> list = new List<RegularAndRegularity>(Regulars);
			int num = insertIndex;
			for (int i = 0; i < count; i++)
			{
				bool flag = false;
				for (int j = num + i; j < list.Count; j++)
				{
					if (j >= 0 && j < list.Count && list[j].Equals(RegularAndRegularity.Empty))
					{
						flag = true;
						list.RemoveAt(j);
						// Removing at j shifts later entries down. Decrementing num while i rises
						// keeps the next forward search starting at the same position.
						num--;
						break;
					}
				}
				if (flag)
				{
					continue;
				}
				for (int j = num + i - 1; j >= 0; j--)
				{
					if (j >= 0 && j < list.Count && list[j].Equals(RegularAndRegularity.Empty))
					{
						flag = true;
						list.RemoveAt(j);
						break;
					}
				}
			}
			for (int k = 0; k < count; k++)
			{
				// A gap reaching past the shortened end is opened at the end.
				list.Insert(Math.Min(insertIndex + k, list.Count), RegularAndRegularity.Empty);
			}
			Regulars = list;
		}

		/// <summary>
		/// Sets the bank at the regular index of that bank
		/// </summary>
		/// <param name="bank"></param>
		public void SetBank(BankMetadata bank)
		{
			// The bank number is converted to a slot offset of 12 per bank, matching the layout
			// built by SetFromMetadata; as there, entries past the twelfth are ignored.
			SetRegulars(AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank.BankRegular) * 12, bank.Regulars.GetRange(0, Math.Min(12, bank.Regulars.Count)));
		}

        /// <summary>
        /// Fires the layer changed event.
        /// </summary>
        protected void FireChange(int index1, int index2)
        {
            // Taking a local copy means a handler removed between the null check and the call
            // cannot cause a null invocation.
            LayerChangeDelegate myDelegate = this.OnLayerChanged;

            if (myDelegate != null)
                myDelegate(index1, index2);
        }

        /// <summary>
		/// Adds all the regulars for the specified regularity for the given bank size.
        /// </summary>
		/// <param name="regularity">The regularity to add</param>
		/// <param name="bankSize">The bank size to use</param>
		public void AddAll(AssignerRegularity regularity, int bankSize = 12)
		{
            Add(AssignerRegularityHelper.Min(regularity), AssignerRegularityHelper.Max(regularity), regularity);

            // A bankSize of zero or less skips the padding; this also avoids a modulo by zero in
            // FillToNextBank.
            if (bankSize > 0)
                 FillToNextBank(bankSize);
		}

        /// <summary>
		/// Add a range of regulars to the list.
        /// </summary>
        /// <param name="minRegular">The min regular</param>
        /// <param name="maxRegular">The max regular</param>
		/// <param name="regularity">The regularity</param>
		public void Add(int minRegular, int maxRegular, AssignerRegularity regularity)
		{
			for (int i = minRegular; i <= maxRegular; i++)
			{
				regulars.Add(new RegularAndRegularity(regularity, i));
			}
		}

        /// <summary>
        /// Add one regular
		/// </summary>
		/// <param name="regular">the regular to add</param>
		public void Add(RegularAndRegularity regular)
		{
			regulars.Add(regular);
		}

		/// <summary>
        /// Add a list of regulars to the existing list.
		/// </summary>
		/// <param name="regulars">The list of regulars to add</param>
		public void Add(IList<RegularAndRegularity> regulars)
		{
			this.regulars.AddRange(regulars);
		}

		/// <summary>
        /// Add a list of regulars for a given regularity to the existing list.
		/// </summary>
		/// <param name="regulars">The list of regulars to add</param>
        /// <param name="regularity">The regularity to use</param>
		public void Add(List<int> regulars, AssignerRegularity regularity)
		{
			foreach (int regular in regulars)
            {
				this.regulars.Add(new RegularAndRegularity(regularity, regular));
            }
		}

		/// <summary>
		/// Adds a number of empty regulars
		/// </summary>
		/// <param name="count"></param>
		private void AddEmpties(int count)
		{
			for (int i = 0; i < count; i++)
			{
				this.regulars.Add(RegularAndRegularity.Empty);
			}
		}

        /// <summary>
        /// Adds empty regulars to fill to the next bank.
        /// </summary>
		/// <param name="bankSize">The bank size to use</param>
		public void FillToNextBank(int bankSize = 12)
        {
            // For example, 30 entries with a bankSize of 12 leave a remainder of 6, so 6 empties
            // bring the list to 36. A remainder of zero adds nothing.
            int numBankRegulars = this.regulars.Count % bankSize; 
			if (numBankRegulars > 0)
			{
				AddEmpties(bankSize - numBankRegulars);
			}
        }

        #endregion PUBLIC METHODS

        #region IAssignerLayer MEMBERS
        /// <summary>
        /// Gets the regular at a given index.
        /// </summary>
        /// <param name="index">The index to use</param>
        /// <param name="regular">The regular, if any</param>
		/// <param name="regularity">The correpsonding regularity, if any</param>
        /// <returns>True if a regular exists, false if not</returns>
		public bool GetRegular(int index, out int regular, out AssignerRegularity regularity)
        {
			LayerElementFlagEnum elementFlag;
			return GetElementAt(index, out regular, out regularity, out elementFlag);
        }

		public bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
		{
			// The property is read once, so the bounds check and the reads use the same list even
			// if Regulars is replaced meanwhile.
			List<RegularAndRegularity> regularsCopy = Regulars;
			elementFlag = LayerElementFlagEnum.None;
			// An empty slot still returns true, with the values carried by
			// RegularAndRegularity.Empty.
			if (index >= 0 && index < regularsCopy.Count)
			{
				regular = regularsCopy[index].Regular;
				regularity = regularsCopy[index].Regularity;
				return true;
			}
			else
			{
				regular = 0;
				regularity = default(AssignerRegularity);
				return false;
			}
		}

        /// <summary>
        /// Returns the number of regulars in this layer
        /// </summary>
        /// <returns>The number of regulars</returns>
        public int GetNumberOfRegulars()
        {
            return this.regulars.Count;
        }

        /// <summary>
        /// Gets the last regular in the list.
        /// Useful for determining the layer length.
        /// </summary>
        /// <param name="regular">The regular, if any</param>
		/// <param name="regularity">The correpsonding regularity, if any</param>
        /// <returns>True if there are regulars in the layer, false otherwise</returns>
		public bool GetLastRegular(out int regular, out AssignerRegularity regularity)
        {
            List<RegularAndRegularity> regularsCopy = this.Regulars;
            int count = regularsCopy.Count;
            if (count > 0)
            {
                // After padding, the last entry can be an empty slot.
                regular = regularsCopy[count - 1].Regular;
                regularity = regularsCopy[count - 1].Regularity;
                return true;
            }
            else
            {
                regular = 0;
                regularity = default(AssignerRegularity);
                return false;
            }
        }

        /// <summary>
        /// Get the index of a given regular.
        /// </summary>
        /// <param name="regular">The regular to find</param>
		/// <param name="regularity">The regularity of the regular to find</param>
        /// <returns>The index of the regular, -1 if it doesn't exist</returns>
        public int IndexOfRegular(int index, int regular,AssignerRegularity regularity)
        {
            List<RegularAndRegularity> regularsCopy = Regulars;

			// The search starts at index. An empty slot matches when the regular and regularity
			// asked for equal those of Empty.
			for (int i = index; i < regularsCopy.Count; i++)
            {
				if ((regularsCopy[i].Regular == regular) && (regularsCopy[i].Regularity == regularity))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the number of function indexes in this layer
        /// </summary>
        /// <returns>The number of regulars</returns>
        public int GetNumberOfFunctionIndexes()
        {
            // This layer has no function indexes, and -1 is returned unconditionally.
            return -1;
        }

        public event LayerChangeDelegate OnLayerChanged;

        #endregion

        /// <summary>
        /// Start-index events are not supported. Handlers are ignored, so these events are never
        /// raised.
        /// </summary>
        event ResetStartIndexDelegate IAssignerLayer.OnResetStartIndex
        {
            add { }
            remove { }
        }

        event SetStartIndexDelegate IAssignerLayer.OnSetStartIndex
        {
            add { }
            remove { }
        }
    }
}
