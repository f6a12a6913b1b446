using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.AssignerConfig
{
	public partial class TabletEffectsGroupPagingFunctions : GroupBuilder
	{
		//	These patterns rely on the underlying arrays being right-aligned

		public const int NumGraphicEqPages = 3;
		/// <summary>
		/// Each page count is also a bit position in the type masks below, so changing a count
		/// moves the keys that select a rack type.
		/// </summary>
		public const int NumMEqPages = 3;
		public const int NumDrawEqPages = 3;
		public const int NumParametricEqPages = 2;
		public const int NumMultiBandCompBands = 3;

		/// <summary>
		/// Keys are single bits below the parametric page count, e.g. with 2 pages they are 4, 2
		/// and 1.
		/// </summary>
		public static readonly Dictionary<int, EffectsRackType> DynamicEqTypes = new Dictionary<int, EffectsRackType>
		{
			{ 1 << NumParametricEqPages, EffectsRackType.DynamicEQ },
			{ 1 << (NumParametricEqPages - 1), EffectsRackType.DynamicEQ2},
			{ 1 << (NumParametricEqPages - 2), EffectsRackType.DynamicEQ1 }
		};

		/// <summary>
		/// Pre and post take the two bits just above the graphic EQ pages (8 and 16 with 3 pages),
		/// and E input is both bits set, 24.
		/// </summary>
		public static readonly Dictionary<int, EffectsRackType> MEqTypes = new Dictionary<int, EffectsRackType>
		{
			{ 1 << NumGraphicEqPages, EffectsRackType.MEQ8},
			{ 1 << (NumGraphicEqPages + 1), EffectsRackType.MEQ16},
			{ (1 << NumGraphicEqPages) | (1 << (NumGraphicEqPages + 1)), EffectsRackType.MEQ24},
		};

		public static readonly Dictionary<int, EffectsRackType> MultiTapDelayTypes = new Dictionary<int, EffectsRackType>
		{
			{ 2, EffectsRackType.Multi2TapDelay },
			{ 4, EffectsRackType.Multi4TapDelay },
			{ 6, EffectsRackType.MultiTapDelay }
		};

		private static bool s_functionsCreated = false;

		protected override void BuildControlGroups()
		{
		}

		protected override void BuildFunctionGroups()
		{
		}

		protected override void BuildSelectionFunctions()
		{
			// The flag is static, so page-swapping functions are built once per process however
			// many builders run.
			if (!s_functionsCreated)
			{
				s_functionsCreated = true;
				BuildPageSwappingSelectionFunctions();
			}
		}
	}
}
