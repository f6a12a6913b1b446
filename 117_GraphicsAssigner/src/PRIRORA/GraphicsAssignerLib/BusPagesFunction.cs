/*
 * Shows which pages of a bus regularity hold content, as an integer bitmask. It reads the layer
 * named "Formatted" plus the bus regularity. The mask is recomputed when the function is built and
 * on every layer change, and input is ignored.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    public class BusPagesFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("BusPagesFunction");

        /// <summary>
        /// Number of positions per page; it is the divisor in UpdatePages, so it must be positive.
        /// </summary>
        private readonly int m_pageSize;
        private readonly IAssignerLayer m_formattedLayer;
        private readonly AssignerRegularity m_busRegularity;

        public BusPagesFunction(string name, AssignerRegularity regularity, int regular, int index, 
            AssignerRegularity busRegularity, int pageSize, LedColourType funcColour = LedColourType.NotSet)
            : base(name, regularity, regular, index,
                DisplayAs.DisplayAsInt,
                new IntValueEventArgs(0),
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                funcColour, true)
        {
            m_busRegularity = busRegularity;
            m_pageSize = pageSize;
            m_formattedLayer = LayerManager.Instance.GetLayer("Formatted" + busRegularity.ToString());
            if (m_formattedLayer != null)
            {
                UpdatePages();

                m_formattedLayer.OnLayerChanged += LayerChanged;
            }
            else
            {
                Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find formatted layer for bus regularity {0}.", busRegularity);
            }
        }

        private void UpdatePages()
        {
            int pages = 0;
            // The loop runs from 0 to NumRegulars inclusive and sets bit i / m_pageSize for each
            // position where GetRegular succeeds. Example: a page size of 8 with filled positions
            // 0, 3 and 17 gives pages 0 and 2, a mask of 5.
            int regulars = AssignerRegularityHelper.NumRegulars(m_busRegularity);
            for (int i = 0; i <= regulars; ++i)
            {
                int r;
                AssignerRegularity ar;
                if (m_formattedLayer.GetRegular(i, out r, out ar))
                {
                    int page = i / m_pageSize;
                    // An int has 32 bits, so page 32 and beyond cannot be flagged; such pages are
                    // traced as errors and left out of the mask.
                    if (page > 31)
                    {
                        Severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                            "UpdatePages unable to represent {0} page {1} in an int bitfield", m_busRegularity, page);
                    }
                    else
                    {
                        pages |= 1 << page;
                    }
                }
            }
            SendToDisplays(new IntValueEventArgs(pages));
        }

        /// <summary>
        /// Every change refreshes the whole mask, whatever range it reports.
        /// </summary>
        private void LayerChanged(int change, int subChange)
        {
            UpdatePages();
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
