#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Project.ControlUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDisplayUtils;
using PRIRORA.TempestUtils.Options;
using static PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils;
#endregion

#region NameSpace
namespace AudioServer
{
    /// <summary>
    /// A filter sub-section of a <see cref="TeltanexFactory" /> section.
    /// Creates the gain, frequency, Q, graph and filter type functions and
    /// calculates the biquad coefficients for the stages of the selected filter type.
    /// </summary>
    internal class ViewCollection
    {
        #region Constants
        protected const double DefaultType = 0.0;
        #endregion

        #region Private Data
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("FiltEQSection");

        private static readonly BoolValueEventArgs FalseRealValue = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs TrueRealValue = BoolValueEventArgs.True;

        private readonly object m_LockObject = new object();

        private readonly FormattedLegendCache m_FormattedLegend = new FormattedLegendCache("Rset", "Reset", "Reset {0}");

        private readonly bool m_TypeEnabled;
        private readonly int m_PathCache;
        private readonly int m_BoundBlock;
        private readonly int m_ArrayEncapsulator;
        private bool m_IsActive;

        private readonly TeltanexFactory m_Parent;
        private readonly ImageSet m_Gain;
        private readonly ConnectionOptions m_Freq;
        private readonly PackageLoader m_Q;
        private readonly BitmapConverter m_Graph;
        private readonly EmulatorStream m_TypeLabel;
        private readonly AssignerRegularity m_BackupServer;
        protected readonly double m_LineLog;
        protected readonly double m_SyncObject;
        private readonly List<BiquadCoeffs> m_Coeffs;
        private bool m_X;
        private TeltanexService m_Type;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewCollection" /> class.
        /// </summary>
        /// <param name="subSectionIndex">
        /// The index of this sub-section within its section.
        /// </param>
        /// <param name="parent">
        /// The <see cref="TeltanexFactory" /> section this sub-section belongs to.
        /// </param>
        /// <param name="sortOrder">
        /// The <see cref="AssignerRegularity" /> instance for the functions.
        /// </param>
        /// <param name="sectionIndex">
        /// The index of the <see cref="TeltanexFactory" /> section this sub-section belongs to.
        /// </param>
        /// <param name="namePrefix">
        /// The prefix for the names of the functions.
        /// </param>
        /// <param name="displayName">
        /// The display name of this sub-section.
        /// </param>
        /// <param name="freqInitial">
        /// The initial frequency.
        /// </param>
        /// <param name="filterTypes">
        /// The filter types available to this sub-section.
        /// </param>
        /// <param name="freqMinimum">
        /// The lower frequency value passed to the frequency function.
        /// </param>
        /// <param name="freqMaximum">
        /// The upper frequency value passed to the frequency function.
        /// </param>
        /// <param name="freqFactor">
        /// The factor passed to the frequency function.
        /// </param>
        /// <param name="qInitial">
        /// The initial Q value.
        /// </param>
        /// <param name="createGain">
        /// Is true to create the gain function.
        /// </param>
        /// <param name="createFreq">
        /// Is true to create the frequency function.
        /// </param>
        /// <param name="createQ">
        /// Is true to create the Q function.
        /// </param>
        /// <param name="createGraph">
        /// Is true to create the graph function.
        /// </param>
        /// <param name="createSectionReset">
        /// Is true to create the section reset function.
        /// </param>
        /// <param name="freqHighPass">
        /// Passed to the frequency function; true for a high pass sub-section.
        /// </param>
        /// <param name="freqLowPass">
        /// Passed to the frequency function; true for a low pass sub-section.
        /// </param>
        /// <param name="typeResolvers">
        /// Optional owners that take the filter types instead of creating type functions.
        /// </param>
        /// <param name="initialTypeIndex">
        /// The index of the initial filter type.
        /// </param>
        /// <param name="useLowSampleRateCalculator">
        /// Passed to the biquad coefficient calculator.
        /// </param>
        public ViewCollection(int subSectionIndex, TeltanexFactory parent, AssignerRegularity sortOrder,
            int sectionIndex, string namePrefix, string displayName, double freqInitial,
            List<TeltanexService> filterTypes,
            double freqMinimum = 0.0, double freqMaximum = 0.0, double freqFactor = 1.0, double qInitial = 1.0,
            bool createGain = true, bool createFreq = true, bool createQ = true, bool createGraph = true,
            bool createSectionReset = false, bool freqHighPass = false, bool freqLowPass = false,
            List<ToolboxResolver> typeResolvers = null, int initialTypeIndex = 0, bool useLowSampleRateCalculator = false)
        {
            m_TypeEnabled = useLowSampleRateCalculator;

            // Every filter type is assumed to have the same stage count as the first one; a list
            // whose types differ in length would index past the mode list in AttachOptions or
            // leave stages unset.
            var listCount = filterTypes.Count;
            // An empty filterTypes list throws here, so at least one type is required.
            m_PathCache = filterTypes[0].AddAspect.Count;
            m_Coeffs = new List<BiquadCoeffs>(m_PathCache);
            // The list is pre-filled with nulls so AttachOptions can assign by index; Add would
            // grow it past the stage count.
            for (var i = 0; i < m_PathCache; i++)
            {
                m_Coeffs.Add(null);
            }

            // Function positions are one-based, so sub-section 0 maps to position 1.
            var firstOrder = subSectionIndex + 1;

            m_ArrayEncapsulator = parent.SortAction(m_PathCache);
            m_BackupServer = sortOrder;
            m_BoundBlock = subSectionIndex;
            m_Parent = parent;
            m_LineLog = freqInitial;
            m_SyncObject = qInitial;
            // initialTypeIndex must be a valid index into filterTypes, otherwise the constructor
            // throws before any function is created.
            m_Type = filterTypes[initialTypeIndex];
            m_IsActive = false;
            if (createGain)
            {
                m_Gain = new ImageSet(namePrefix + "Gain", sortOrder, sectionIndex, firstOrder,
                    displayName, new RealValueEventArgs(DefaultType), this);
            }

            if (createFreq)
            {
                m_Freq = new ConnectionOptions(namePrefix + "Freq", sortOrder, sectionIndex, firstOrder,
                    displayName, new RealValueEventArgs(freqInitial), freqMinimum, freqMaximum, this,
                    freqHighPass, freqLowPass, freqFactor);
            }
            if (createQ)
            {
                m_Q = new PackageLoader(namePrefix + "Q", sortOrder, sectionIndex, firstOrder, displayName,
                    new RealValueEventArgs(qInitial), m_Type.CloneView, m_Type.AllocateImage, this);
            }
            if (createGraph)
            {
                m_Parent.StoreAssignerFunction(m_Graph = new BitmapConverter(namePrefix + "Graph", sortOrder, sectionIndex, firstOrder, m_PathCache));
            }
            if (createSectionReset)
            {
                parent.StoreFunction(new SelectiveResetGenericFunction(namePrefix + "SectionReset", sortOrder, sectionIndex, firstOrder, DisableOutline, m_FormattedLegend.GetLegends(displayName)));
            }
            // With a single filter type there is nothing to select, so no type functions or type
            // label are created.
            if (listCount > 1)
            {
                if (typeResolvers == null)
                {
                    var types = filterTypes.Select((t, i) => new MenuItemAttribute<TeltanexService, int>(t, i));
                    var firstItem = new IntercancelSet(false);
                    // Only the first type function is told it is first; all type functions share
                    // the same IntercancelSet instance.
                    var firstThroughHistory = true;

                    foreach (var mIa in types)
                    {
                        var itemName = namePrefix + "Type" + mIa.curTypeInfo.ClearView;
                        // Exactly one type function starts active, the one matching
                        // initialTypeIndex.
                        var isActive = mIa.curListIndex == initialTypeIndex ? TrueRealValue : FalseRealValue;
                        m_Parent.StoreFunction(new ProjectCollection(itemName, sortOrder, sectionIndex, firstOrder, isActive, mIa.curTypeInfo, this, firstItem, firstThroughHistory));
                        firstThroughHistory = false;
                    }

                    m_Parent.StoreAssignerFunction(m_TypeLabel = new EmulatorStream(namePrefix + "TypeLabel", sortOrder, sectionIndex, firstOrder, m_Type));
                }
                else
                {
                    // typeResolvers must hold at least as many entries as filterTypes, because
                    // ElementAt throws past its end.
                    for (var i = 0; i < filterTypes.Count; i++)
                    {
                        var item = typeResolvers.ElementAt(i);
                        var filterType = filterTypes.ElementAt(i);
                        item.ChangeTextFile(subSectionIndex, filterType);
                    }
                }
            }

            // Gain, frequency and Q are stored after the graph, reset and type functions, which
            // keeps that registration order.
            if (m_Gain != null)
            {
                m_Parent.StoreFunction(m_Gain);
            }

            if (m_Freq != null)
            {
                m_Parent.StoreFunction(m_Freq);
            }

            if (m_Q != null)
            {
                m_Parent.StoreFunction(m_Q);
            }

            SystemSettingsViewer sv = SystemSettingsViewer.TheSettingsViewer;
            // The coefficients depend on the sample rate, so a change recalculates every stage and
            // redraws the graph.
            sv.CurrentSampleRate.ValueChanged += OnParametersChanged;

            // Coefficients are calculated once at construction, so FormatProject never returns the
            // placeholder nulls after this point.
            AttachOptions();
        }
        #endregion

        #region Public Properties
        public int PrintCommand => m_ArrayEncapsulator;

        /// <summary>
        /// The number of biquad stages.
        /// </summary>
        public int SearchConnection => m_PathCache;

        /// <summary>
        /// The section that this instance belongs to.
        /// </summary>
        internal TeltanexFactory ConnectFunction => m_Parent;

        /// <summary>
        /// The <see cref="ImageSet" /> instance for this sub-section.
        /// </summary>
        public ImageSet ToggleControl => m_Gain;

        /// <summary>
        /// The <see cref="ConnectionOptions" /> instance for this sub-section.
        /// </summary>
        public ConnectionOptions UpdateServer => m_Freq;

        /// <summary>
        /// The <see cref="PackageLoader" /> instance for this sub-section.
        /// </summary>
        public PackageLoader NavigateForm => m_Q;
        #endregion

        #region Public Methods
        public virtual double ExitConfig()
        {
            // Without a frequency function the initial frequency is used as a constant.
            return m_Freq?.CurrentRealValue.RealValue ?? m_LineLog;
        }

        /// <summary>
        /// A fixed gain on the filter type overrides the user gain; with neither, the result is
        /// zero.
        /// </summary>
        public virtual double EditPartition()
        {
            double ret;

            lock (m_LockObject)
            {
                if (m_Type.SelectQueue != null)
                {
                    ret = m_Type.SelectQueue.Value;
                }
                else
                {
                    ret = m_Gain?.CurrentRealValue.RealValue ?? DefaultType;
                }
            }

            return ret;
        }

        /// <summary>
        /// A fixed Q on the filter type overrides the user Q; with neither, the initial Q is used.
        /// </summary>
        public double SplitStub()
        {
            double ret;

            lock (m_LockObject)
            {
                if (m_Type.DeleteNetwork != null)
                {
                    ret = m_Type.DeleteNetwork.Value;
                }
                else
                {
                    ret = m_Q?.CurrentRealValue.RealValue ?? m_SyncObject;
                }
            }

            return ret;
        }

        /// <summary>
        /// A copy is returned so callers can iterate it without holding the lock while another
        /// thread recalculates.
        /// </summary>
        public List<BiquadCoeffs> FormatProject()
        {
            List<BiquadCoeffs> ret;

            lock (m_LockObject)
            {
                ret = new List<BiquadCoeffs>(m_Coeffs);
            }

            return ret;
        }

        public void QuoteDockingPane(bool value)
        {
            lock (m_LockObject)
            {
                m_X = value;
                OrderDevice();
            }
        }
        #endregion

        #region Private Member Functions
        #region Coefficient Calculation Functions

        private void AttachOptions()
        {
            lock (m_LockObject)
            {
                for (var i = 0; i < m_PathCache; ++i)
                {
                    // While the active flag is set, every stage is calculated as flat instead of
                    // using the type's mode.
                    var mode = !m_IsActive ? m_Type.AddAspect[i] : BiquadMode.Flat;
                    // The lock is re-entered by ExitConfig, EditPartition and SplitStub on the
                    // same thread, which C# monitors allow.
                    m_Coeffs[i] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(mode, ExitConfig(), EditPartition(), SplitStub()), m_TypeEnabled);
                }

                // The flag flips the sign of one coefficient of the first stage only, after the
                // calculation, so it is applied again on every recalculation.
                if (m_X)
                {
                    m_Coeffs[0].CoeffE *= -1;
                }
            }

            // The graph is updated outside the lock; FormatProject takes its own snapshot.
            SplitPackage();
        }


        #endregion
        /// <summary>
        /// Each stage is sent to the graph separately, and the section's combined data is sent
        /// last.
        /// </summary>
        public void SplitPackage()
        {
            if (m_Graph != null)
            {
                var listOfCoeffs = FormatProject();
                for (var i = 0; i < m_PathCache; i++)
                {
                    m_Graph.SearchAssembly(i, listOfCoeffs[i], ExitConfig(), false);
                }

                m_Graph.IncreasePath(m_Parent.GenerateAssembly(), true);
            }
        }

        /// <summary>
        /// A true value makes the function invalid, so the flag passed in is negated.
        /// </summary>
        private static void SaveEditor(GenericFunction function, bool value)
        {
            ((DisableableAssignerFunction)function.GenericAssignerFunction).SetValidity(!value);
        }

        public void FindContext(TeltanexService value)
        {
            lock (m_LockObject)
            {
                // Only the type reference is swapped under the lock; function validity and Q
                // limits are updated afterwards without it.
                m_Type = value;
            }
            if (m_Gain != null)
            {
                SaveEditor(m_Gain, value.PublishView);
            }
            if (m_Q != null)
            {
                SaveEditor(m_Q, value.OpenFile);
                m_Q.ReduceView(value.CloneView, value.AllocateImage);
            }

            if (m_TypeLabel != null)
                m_TypeLabel.PublishServer(value);
            // Recalculates the coefficients for the new type's stage modes.
            OrderDevice();
        }

        public void OrderDevice()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "FiltEQSection.Update() called. Gain {0}, Freq {1}, Q {2}", EditPartition(), ExitConfig(), SplitStub());
            AttachOptions();

            m_Parent.ShowProcess(m_BoundBlock);
        }

        /// <summary>
        /// Pass false for performUpdate to set the flag without recalculating, for example when a
        /// caller updates several sub-sections and refreshes once.
        /// </summary>
        public void ResolveTreeNode(bool value, bool performUpdate = true)
        {
            lock (m_LockObject)
            {
                m_IsActive = value;
            }
            if (performUpdate)
            {
                OrderDevice();
            }
        }

        public bool ProcessSymbol()
        {
            return m_IsActive;
        }
        #endregion

        #region Event Handlers

        private void OnParametersChanged(object source, EventArgs e)
        {
            OrderDevice();
        }


        #endregion

        #region Owned Generic Functions

        /// <summary>
        /// Gets a sequence of <see cref="GenericFunction" /> objects owned by this instance.
        /// </summary>
        private IEnumerable<GenericFunction> DisableOutline
        {
            get
            {
                if (m_Gain != null)
                    yield return m_Gain;
                if (m_Freq != null)
                    yield return m_Freq;
                if (m_Q != null)
                    yield return m_Q;
            }
        }
        #endregion
    }
}
#endregion
