using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.Layers;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A layer covering one contiguous run of a single regularity. Position i maps to startRegular
    /// + i, and no list is stored.
    /// </summary>
    public class HomogeneousLayer : IAssignerLayer
    {
        #region Fields
        /// <summary>
        /// The Regularity for this <see cref="HomogeneousLayer"/>
        /// </summary>
		private AssignerRegularity regularity;

        /// <summary>
        /// The starting Regular for this <see cref="HomogeneousLayer"/>
        /// </summary>
		private int startRegular;

        /// <summary>
        /// The ending Regular for this <see cref="HomogeneousLayer"/>
        /// </summary>
		private int endRegular;

        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Create a <see cref="Regularity"/> layer with the given regularity, the minimum allowed value
        /// of the regularity, and the maximum allowed value of the regularity.
        /// </summary>
        /// <param name="regularity">The <see cref="Regularity"/> to create a layer for</param>
        /// <param name="min">The lower limit of regulars</param>
        /// <param name="max">The upper limit of regulars</param>
        public HomogeneousLayer(AssignerRegularity regularity, int min, int max)
        {
            this.regularity = regularity;
            // ensure that the min and max are in the range allowed for
            // this regularity
            if (min < AssignerRegularityHelper.Min(regularity))
            {
                // The requested range is clamped into the range allowed for the regularity.
                min = AssignerRegularityHelper.Min(regularity);
            }
            if (max > AssignerRegularityHelper.Max(regularity))
            {
                max = AssignerRegularityHelper.Max(regularity);
            }
            // ensure that the max is greater than or equal to the min
            if (max < min)
            {
                // After clamping, an inverted range collapses to the single regular min, so the
                // layer always holds at least one position. For example, min 10 and max 5 give
                // 10..10.
                max = min;
            }

            // store the min and max
            startRegular = min;
            endRegular = max;
        }

        /// <summary>
        /// Create a <see cref="Regularity"/> layer with the given regularity. Regular values will range from lowest
        /// to highest allowed for that regularity.
        /// </summary>
        /// <param name="regularity">The <see cref="Regularity"/> to create a layer for</param>
        public HomogeneousLayer(AssignerRegularity regularity)
            : this(regularity, AssignerRegularityHelper.Min(regularity), AssignerRegularityHelper.Max(regularity))
        {
        }
        #endregion // Constructors

        #region IAssignerLayer Members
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
			// The regularity is set even when the index is out of range.
			regularity = this.regularity;
			elementFlag = LayerElementFlagEnum.None;
            if ((index < 0) || (index >= GetNumberOfRegulars()))
            {
                regular = 0;
                return false;
            }
            else
            {
                regular = startRegular + index;
                return true;
            }
        }

        /// <summary>
        /// Returns the number of regulars in this layer
        /// </summary>
        /// <returns>The number of regulars</returns>
        public int GetNumberOfRegulars()
        {
            // The count is inclusive of both ends. For example, 1..48 gives 48, and it is never
            // below 1.
            return (endRegular - startRegular + 1);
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
            regularity = this.regularity;
            regular = this.endRegular;
            // Always true, because this layer is never empty.
            return true;
        }

        /// <summary>
        /// Get the index of a given regular.
        /// </summary>
        /// <param name="regular">The regular to find</param>
		/// <param name="regularity">The regularity of the regular to find</param>
        /// <returns>The index of the regular, -1 if it doesn't exist</returns>
        public int IndexOfRegular(int index, int regular,AssignerRegularity regularity)
        {
            if (regularity != this.regularity)
            {
                return -1;
            }
            else if ((regular < startRegular) || (regular > endRegular))
            {
                return -1;
            }
            else
            {
                // For example, with startRegular 5 and regular 9 the result is 4. Searching from
                // index 6 would then return -1.
                int result = regular - startRegular;
                // only return the result if it's greater than or equal
                // to the index where we're starting our search from.
                if (result >= index)
                {
                    return (result);
                }
                else
                {
                    return (-1);
                }
            }
        }

        /// <summary>
        /// Returns the number of function indexes in this layer
        /// </summary>
        /// <returns>The number of regulars</returns>
        public int GetNumberOfFunctionIndexes()
        {
            return -1;
        }

        /// <summary>
        /// Triggered when a change in the layer occurs
        /// </summary>
        event LayerChangeDelegate IAssignerLayer.OnLayerChanged
        {
            // The range is fixed at construction, so no change events are raised and handlers are
            // ignored.
            add { }
            remove { }
        }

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
        #endregion
    }
}
