/*
 * Keeps, per index, the display number of each source whose LED is lit, and sends the sorted,
 * distinct set of those numbers as an integer list. OnLedChanged stores an index's number when its
 * LED is on and -1 when it is off. It sends the list when no batch is pending, or when the pending
 * count reaches zero. OnMapChanged re-reads the numbers of entries that are not below zero when
 * the map for displayRegularity changes. Both methods change displayNumbers under
 * displayNumbersLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using Utils = PRIRORA.UtilsLib.Utils;

namespace GraphicsAssigner
{
    public class XmlFileDesigner :
        AssignerFunction
    {
        #region Private Static Fields

        private static SeverityTraceSource trace =
			new SeverityTraceSource("GroupedValuesFunction", true);

        #endregion

        #region Private attributes

        /// <summary>
        /// Keys are source indexes. Values are display numbers, and -1 marks an index whose LED is
        /// off.
        /// </summary>
        private SortedDictionary<int, int> displayNumbers;
        private object displayNumbersLock;

        /// <summary>
        /// While this count is positive, each LED change decrements it, and the list is sent only
        /// when it reaches zero. For example, 3 pending changes give one send, after the third
        /// change.
        /// </summary>
        private int pendingCount;

        private AssignerRegularity displayRegularity;

        #endregion

        #region Private events

        private void OnMapChanged(
            object sender,
            AssignerRegularityEventArgs e)
        {
            if (e.Regularity != displayRegularity)
            {
				return;
            }

			List<int> shownNumbers;
			lock (displayNumbersLock)
			{
			// Entries below zero are left unchanged, so unlit sources stay out of the list after a
			// remap.
			for (int index = Enumerable.Min(displayNumbers.Keys); index <= Enumerable.Max(displayNumbers.Keys); index++)
			{
				if (displayNumbers[index] < 0)
				{
					continue;
				}
				displayNumbers[index] = PathNumMapViewer.TheViewer.GetDisplayNumber(displayRegularity, index);
			}

			shownNumbers = new SortedSet<int>(displayNumbers.Values.Where(
				HasDisplayNumber)).ToList();
			}

			SendToDisplays(new IntListValueEventArgs(shownNumbers));
        }

        private void OnLedChanged(object sender, ValueEventArgs e)
        {
			var eventAssignerControl = (AutoEventAssignerControl)sender;
			int index = eventAssignerControl.Index;
            // Indexes without an entry are ignored.
            if (!displayNumbers.Keys.Contains(index))
            {
                return;
            }

			// With no display regularity, the index itself is used as the shown number.
			int displayNumber = eventAssignerControl.Index;
            if (displayRegularity != AssignerRegularity.None)
            {
                displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(displayRegularity, index);
            }

            var ledData = e as LedValueEventArgs;
            bool ledState = false;
            // Any status other than Off lights the entry. A value that is not LED data counts as
            // off.
            if (ledData != null &&
                ledData.LedStatus != LedStatus.Off)
            {
                ledState = true;
            }

            bool sendPackage = false;
            List<int> activeNumbers = null;
            lock (displayNumbersLock)
            {
                if (ledState)
                {
					displayNumbers[index] = displayNumber;
                }
                else
                {
                    displayNumbers[index] = -1;
                }

                if (pendingCount > 0)
                {
                    --pendingCount;
                    if (pendingCount == 0)
                    {
                        sendPackage = true;
                    }
                }
                else
                {
                    sendPackage = true;
                }

                if (sendPackage)
                {
                    activeNumbers = new SortedSet<int>(displayNumbers.Values.Where(
                        IsActive)).ToList();
                }
            }

			if (sendPackage)
			{
				SendToDisplays(new IntListValueEventArgs(activeNumbers));
			}
        }
        #endregion

        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// A number counts as shown only if it is zero or above, so -1 entries are filtered out.
        /// </summary>
        private static bool HasDisplayNumber(int displayNumber)
        {
            return displayNumber >= 0;
        }

		private static bool IsActive(int displayNumber)
		{
			return displayNumber >= 0;
		}
	}
}
