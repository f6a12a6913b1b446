/*
 * Extension methods that treat a DomainStreamRegistryTree as banks of 12 entries, read through
 * PublishDockingPane with the total taken from AllocateNode. They yield a padded entry list, a
 * long or short label text, a bank colour and the bank count. Label texts use PathNumMapViewer
 * display numbers, and a range that won't fit one label comes back as "Misc".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    public static class AddinDictionaryRegistryTree
    {
        public const string urlList = "Misc";
        public const LedColourType cancelInitialized = LedColourType.DarkGrey;

        /// <summary>
        /// Returns null for a bank below CardReverb.Min() or one starting at or past the entry
        /// count. Otherwise it returns the bank's readable entries, padded with zero entries to 12.
        /// Five readable entries get seven padding entries; none leaves the list empty, since 0 %
        /// 12 is 0.
        /// </summary>
        public static List<RegularAndRegularity> DetachBookmark(this DomainStreamRegistryTree layer, int bank)
        {
            if (bank < AssignerRegularity.CardReverb.Min()) return null;
            int first = AssignerRegularity.CardReverb.ToIndex(bank) * 12;
            int last = first + 12;
            int count = layer.AllocateNode();
            if (first >= count) return null;

            List<RegularAndRegularity> result = new List<RegularAndRegularity>();
            for (int i = first; i < last && i < count; i++)
            {
                int regular;
                AssignerRegularity regularity;
                if (layer.PublishDockingPane(i, out regular, out regularity)) result.Add(new RegularAndRegularity(regularity, regular));
            }
            if (result.Count % 12 != 0) for (int j = result.Count % 12; j < 12; j++) result.Add(new RegularAndRegularity(0, 0));
            return result;
        }

		/// <summary>
		/// Builds long-label text for entries start to end-1, and returns empty if the first entry
		/// is unreadable or has regularity 0. Later entries must share its regularity or have
		/// regularity 0, or the loop stops early and "Misc" is returned. With contiguous display
		/// numbers, gaps split ranges, so 1,2,3,5 gives "Label 1-3,5"; otherwise only the first and
		/// last show, as "Label 1-5".
		/// </summary>
		public static string JoinAspect(this DomainStreamRegistryTree layer, int start, int end) {
			int number;
			AssignerRegularity regularity;
			if(layer.PublishDockingPane(start, out number, out regularity) && (int) regularity != 0) {
				bool contiguous = PathNumMapViewer.TheViewer.VisibleDisplayNumbersAreContiguous(regularity);
				number = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, number);
				StringBuilder text = new StringBuilder(regularity.LongLabel()).Append(' ').Append(number);
				int i = start+1;
				AssignerRegularity nextRegularity = 0;
				int nextNumber = number;
				int previous = number;
				int rangeStart = number;
				for(; i < end && layer.PublishDockingPane(i, out nextNumber, out nextRegularity) && (nextRegularity == regularity || (int) nextRegularity == 0); i++) {
					if(nextRegularity == regularity) {
						nextNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(nextRegularity, nextNumber);
						if(contiguous && nextNumber != previous+1) {
							if(rangeStart != previous) text.Append('-').Append(previous);
							text.Append(',').Append(nextNumber);
							rangeStart = nextNumber;
						}
						previous = nextNumber;
					}
					else if(rangeStart != previous) {
						text.Append('-').Append(previous);
						rangeStart = previous;
					}
				}
				if(i < end) return "Misc";
				// Only the last entry read can still close an open range; a trailing regularity-0
				// entry adds nothing.
				if((int) nextRegularity != 0 && rangeStart != nextNumber) text.Append('-').Append(nextNumber);
				return text.ToString();
			}
			return string.Empty;
		}

        public static string UnregisterEditor(this DomainStreamRegistryTree layer, int bank)
        {
            int first = AssignerRegularity.CardReverb.ToIndex(bank) * 12;
            int last = first + 12;
            return layer.JoinAspect(first, last);
        }

		/// <summary>
		/// Short-label form of a range: entries with regularity 0 or failed reads are skipped, none
		/// left gives empty, and text over 60 characters gives "Misc".
		/// </summary>
		public static string InsertPane(this DomainStreamRegistryTree layer, int start, int end) {
			List<int> numbers = new List<int>();
			List<AssignerRegularity> regularities = new List<AssignerRegularity>();
			int i, regular;
			AssignerRegularity regularity;
			for(i = start; i < end; i++) {
				if(layer.PublishDockingPane(i, out regular, out regularity) && (int) regularity != 0) {
					numbers.Add(PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular));
					regularities.Add(regularity);
				}
			}
			if(numbers.Count == 0) return string.Empty;
			StringBuilder text = LoadControl(numbers, regularities, false);
			if(text.Length <= 60) return text.ToString();
			return "Misc";
		}

		/// <summary>
		/// Each run of equal regularities is written as its label and first number, and runs are
		/// joined by " | ". Within a run, consecutive numbers collapse to "-n" while others add
		/// ",n". The two lists are matched by index, so A,A,A,A,B with 1,2,3,7,4 give "A 1-3,7 | B
		/// 4".
		/// </summary>
		public static StringBuilder LoadControl(List<int> numbers, List<AssignerRegularity> regularities, bool longLabels) {
			int count = numbers.Count;
			StringBuilder text = new StringBuilder();
			for(int i = 0; i < count; i++) {
				if(i == 0) {
					text.Append(longLabels ? regularities[i].LongLabel()+" "+numbers[i] : regularities[i].Label()+" "+numbers[i]);
				}
				else if(regularities[i] != regularities[i-1]) {
					text.Append(longLabels ? " | "+regularities[i].LongLabel()+" "+numbers[i] : " | "+regularities[i].Label()+" "+numbers[i]);
				}
				while(i < count-1 && regularities[i+1] == regularities[i]) {
					if(numbers[i+1] == numbers[i]+1) {
						i++;
						for(; i < count-1 && regularities[i+1] == regularities[i] && numbers[i+1] == numbers[i]+1; i++) ;
						text.Append("-"+numbers[i]);
					}
					else {
						i++;
						text.Append(","+numbers[i]);
					}
					// After a range or single value, the next same-regularity number is written at
					// once as ",n" unless it starts a run, before the run check repeats.
					if(i < count-1 && regularities[i+1] == regularities[i] && numbers[i+1] != numbers[i]+1) {
						i++;
						text.Append(","+numbers[i]);
					}
				}
			}
			return text;
		}

        public static string QuoteOptions(this DomainStreamRegistryTree layer, int bank)
        {
            int first = AssignerRegularity.CardReverb.ToIndex(bank) * 12;
            int last = first + 12;
            return layer.InsertPane(first, last);
        }

        /// <summary>
        /// The colour comes from the bank's first entry alone: Blue for exciter inputs or outputs,
        /// otherwise the default-colour table lookup with DarkGrey passed in. It is DarkGrey when
        /// that entry is unreadable or has regularity 0.
        /// </summary>
        public static LedColourType NavigateSolution(this DomainStreamRegistryTree layer, int bank)
        {
            int first = AssignerRegularity.CardReverb.ToIndex(bank) * 12;
            int regular;
            AssignerRegularity regularity;
            if (layer.PublishDockingPane(first, out regular, out regularity) && (int)regularity != 0)
            {
                if (regularity == AssignerRegularity.ExciterInputs || regularity == AssignerRegularity.ExciterOutputs)
                    return LedColourType.Blue;

                return Utils.AssemblyResolverStubLoader.ConnectWindow<AssignerRegularity, LedColourType>(ColourConstants.MasterRegularityDefaultColours, regularity, LedColourType.DarkGrey);
            }
            return LedColourType.DarkGrey;
        }

        /// <summary>
        /// Ceiling division: 25 entries give 2, plus 1 for the partial bank.
        /// </summary>
        public static int SplitStore(this DomainStreamRegistryTree layer)
        {
            int banks = layer.AllocateNode() / 12;
            if (layer.AllocateNode() % 12 != 0) banks++;
            return banks;
        }
        public static string DisconnectDialog(this DomainStreamRegistryTree layer)
        {
            return layer.JoinAspect(0, layer.AllocateNode());
        }

    }
}
