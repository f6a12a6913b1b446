/*
 * Extension methods on CommandSettings that turn its indexed entries into bank lists, display
 * labels, LED colours and bank counts. Each entry is read through UpdateServer as a regularity and
 * a number. Entries are grouped into banks of 12, where bank n covers indices (n-1)*12 to n*12-1.
 * Numbers are mapped through the path number viewer before display, and runs of consecutive
 * numbers are written as ranges such as 1-3,5. Text that cannot be summarised falls back to
 * queryID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UsbTiles;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public static class FormResolver 
    {
        public const string queryID = "Misc";
        /// <summary>
        /// The colour SearchComponent returns when a bank's first entry is missing or empty.
        /// </summary>
        public const LedColourType activeFont = LedColourType.InvalidBright;
        private const int BankSize = 12;

        public static List<RegularAndRegularity> ReduceSelection(this CommandSettings settings, int bank)
        {
            if (bank < 1) return null;
            int start = (bank - 1) * BankSize;
            int end = start + BankSize;

            // total is the entry count. A bank that starts at or past it gives null, as does a
            // bank number below 1.
            int total = settings.EnableControl();
            if (start >= total) return null;

            var result = new List<RegularAndRegularity>();

            for (int index = start; index < end && index < total;
                 index++)
            {
                int number;
                AssignerRegularity regularity;
                if (settings.UpdateServer(index, out number, out regularity))
                    result.Add(new RegularAndRegularity(regularity, number));
            }

            // Only entries that UpdateServer reads are added, so the list is padded back up to 12
            // with default entries. For example, bank 2 with 17 entries reads indices 12 to 16 and
            // gets 7 padding entries. An empty result gets no padding.
            if (result.Count % BankSize != 0)
            {
                int padding = BankSize - result.Count % BankSize;
                for (int i = 0; i < padding; i++)
                    result.Add(new RegularAndRegularity(default(AssignerRegularity), 0));
            }
            return result;
        }

        public static string PublishClient(this CommandSettings settings, int start, int end)
        {
            int firstNumber;

            AssignerRegularity firstRegularity;
            // The first entry fixes the regularity and starts the text. If that entry is missing
            // or empty, the result is an empty string even when later entries are set.
            if (settings.UpdateServer(start, out firstNumber, out firstRegularity) &&
                firstRegularity != default(AssignerRegularity))
            {
                firstNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(firstRegularity, firstNumber);

                var text = new StringBuilder(AssignerRegularityHelper.LongLabel(firstRegularity)).Append(' ').Append(firstNumber);

                int index = start + 1;

                var regularity = default(AssignerRegularity);
                int number = firstNumber;

                // rangeStart is the first number of the run being written and previousNumber is
                // its last. They differ only while a range is open and still needs its '-end'.
                int previousNumber = firstNumber;
                int rangeStart = firstNumber;
                for (; index < end; index++)
                {
                    // A failed read or a different regularity leaves the loop early, and the
                    // method then returns queryID.
                    if (!settings.UpdateServer(index, out number, out regularity) ||
                        !(regularity == firstRegularity || regularity == default(AssignerRegularity)))
                        break;

                    if (regularity == firstRegularity)
                    {
                        number = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, number);
                        if (number != previousNumber + 1)
                        {
                            if (rangeStart != previousNumber) text.Append('-').Append(previousNumber);
                            text.Append(',').Append(number);
                            rangeStart = number;
                        }
                        previousNumber = number;
                    }
                    else if (rangeStart != previousNumber)
                    {
                        // An empty entry closes the open range with its last number.
                        text.Append('-').Append(previousNumber);
                        rangeStart = previousNumber;
                    }
                }

                if (index < end) return FormResolver.queryID;
                // Trace for the numbers 1, 2, 3, 5: 2 and 3 extend the run, and 5 closes it with
                // '-3' and adds ',5'. The final check adds nothing because the run at 5 holds one
                // number, so the result is the long label followed by 1-3,5.
                if (regularity != default(AssignerRegularity) && rangeStart != number) text.Append('-').Append(number);

                return text.ToString();
            }

            return string.Empty;
        }

        public static string BatchBuildTemplate(this CommandSettings settings, int bank)
        {
            int start = (bank - 1) * BankSize;
            int end = start + BankSize;
            return settings.PublishClient(start, end);
        }

        public static string SortPlugin(this CommandSettings settings, int start, int end)
        {
            var numbers = new List<int>();
            var regularities = new List<AssignerRegularity>();

            int index;
            for (index = start; index < end; index++)
            {
                int number;
                AssignerRegularity regularity;

                // Failed reads and empty entries are skipped here rather than ending the summary.
                if (!settings.UpdateServer(index, out number, out regularity) ||
                    regularity == default(AssignerRegularity)) continue;

                numbers.Add(PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, number));
                regularities.Add(regularity);
            }

            if (numbers.Count == 0) return string.Empty;

            const int maxLength = 60;
            StringBuilder text;

            text = UncheckAction(numbers, regularities, false);

            return text.Length <= maxLength ? text.ToString() : FormResolver.queryID;
        }

        /// <summary>
        /// Writes each regularity's short or long label once, followed by its numbers, with ' | '
        /// between regularity changes. For example, A1, A2, A3, A5, A7, B1 gives 'A 1-3,5,7 | B 1'.
        /// Both lists are indexed by i up to numbers.Count, so they must be the same length.
        /// </summary>
        public static StringBuilder UncheckAction(List<int> numbers, List<AssignerRegularity> regularities, bool longLabels)
        {
            int count = numbers.Count;
            var text = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i == 0) text.Append(longLabels ? AssignerRegularityHelper.LongLabel(regularities[i]) + " " + numbers[i] : AssignerRegularityHelper.Label(regularities[i]) + " " + numbers[i]);
                else if (regularities[i] != regularities[i - 1])
                    text.Append(" | " + (!longLabels ? AssignerRegularityHelper.Label(regularities[i]) : AssignerRegularityHelper.LongLabel(regularities[i])) + " " + numbers[i]);

                // This loop advances i itself, so the for loop's i++ then lands on the first entry
                // of the next regularity.
                while (i < count - 1 && regularities[i + 1] == regularities[i])
                {
                    if (numbers[i + 1] == numbers[i] + 1)
                    {
                        i++;
                        while (i < count - 1 && regularities[i + 1] == regularities[i] && numbers[i + 1] == numbers[i] + 1) i++;
                        text.Append("-" + numbers[i]);
                    }
                    else
                    {
                        i++;
                        text.Append("," + numbers[i]);
                    }

                    // After a range, the next number of the same regularity cannot be consecutive,
                    // so it is appended here. After a single ',' number, a consecutive successor
                    // is left for the next pass, which writes it as '-end'.
                    if (i < count - 1 && regularities[i + 1] == regularities[i] && numbers[i + 1] != numbers[i] + 1)
                    {
                        i++;
                        text.Append("," + numbers[i]);
                    }
                }

            }
            return text;
        }

        public static string ExitXmlFile(this CommandSettings settings, int bank)
        {
            int start = (bank - 1) * BankSize;
            int end = start + BankSize;

            return SortPlugin(settings, start, end);
        }

        public static LedColourType SearchComponent(this CommandSettings settings, int bank)
        {
            int number;
            AssignerRegularity regularity;

            int index = (bank - 1) * BankSize;

            // Only the bank's first entry decides the colour. MainLevel and Mute give Bright, and
            // any other regularity is looked up in the default colour table, with activeFont also
            // passed in.
            if (settings.UpdateServer(index, out number, out regularity) &&
                regularity != default(AssignerRegularity))
                return regularity == AssignerRegularity.MainLevel || regularity == AssignerRegularity.Mute
                           ? LedColourType.Bright
                           : Utils.QueueHelperAspectToken.DeployCommand<AssignerRegularity, LedColourType>(
                                 ColourConstants.MasterRegularityDefaultColours, regularity, activeFont);

            return activeFont;
        }

        public static int UncheckRegistry(this CommandSettings settings)
        {
            // This is ceiling division: 25 entries give 2 full banks plus 1 partial bank, so 3,
            // and 0 entries give 0.
            int bankCount = settings.EnableControl() / BankSize;
            if (settings.EnableControl() % BankSize != 0) bankCount++;
            return bankCount;
        }

        public static string ShowDevice(this CommandSettings settings)
        {
            return settings.PublishClient(0, settings.EnableControl());
        }
    }
}
