#region Using Directives
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
#endregion

#region Namespace
namespace AudioServer
{
    internal class TeltanexService
    {
        /// <summary>
        /// The file defines this constant, but the class itself never reads it.
        /// </summary>
        public const int queryHeader = 4;
        private readonly string m_Name;
        private readonly string[] m_ShortNames;
        /// <summary>
        /// The list is stored as given, so the caller must not change it later; its length sets the
        /// stage count of every sub-section that uses this type.
        /// </summary>
        private readonly List<BiquadMode> m_Modes;
        private readonly double m_QFirstParameter;
        private readonly double m_QSecondParameter;
        /// <summary>
        /// When set, this value replaces the user gain in the coefficient calculation.
        /// </summary>
        private readonly double? m_FixedGain;
        /// <summary>
        /// When set, this value replaces the user Q in the coefficient calculation.
        /// </summary>
        private readonly double? m_FixedQ;
        /// <summary>
        /// This flag and PublishView disable the gain function while this type is selected.
        /// </summary>
        private readonly bool m_GainDisabled;
        private readonly bool m_QDisabled;


        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexService" /> class.
        /// </summary>
        /// <param name="name">
        /// The name for this filter Type.
        /// </param>
        /// <param name="shortNames">
        /// The short names for this filter Type.
        /// </param>
        /// <param name="modes">
        /// The modes for the biquad stages that correspond to this filter type.
        /// </param>
        /// <param name="qFirstParameter">
        /// The first value passed to the Q function.
        /// </param>
        /// <param name="qSecondParameter">
        /// The second value passed to the Q function.
        /// </param>
        /// <param name="fixedGain">
        /// The fixed gain, or null if the gain is defined by the user.
        /// </param>
        /// <param name="fixedQ">
        /// The fixed Q factor, or null if the Q is defined by the user.
        /// </param>
        /// <param name="gainDisabled">
        /// Indicates whether the gain function is disabled for this filter type.
        /// </param>
        /// <param name="qDisabled">
        /// Indicates whether the Q function is disabled for this filter type.
        /// </param>
        public TeltanexService(string name, string[] shortNames,
            List<BiquadMode> modes,
            double qFirstParameter = 0.0, double qSecondParameter = 0.0, double? fixedGain = null,
            double? fixedQ = null,
            bool gainDisabled = false, bool qDisabled = false)
        {
            m_Name = name;
            m_ShortNames = shortNames;
            m_Modes = modes;
            m_QFirstParameter = qFirstParameter;
            m_QSecondParameter = qSecondParameter;
            m_FixedGain = fixedGain;
            m_FixedQ = fixedQ;
            m_GainDisabled = gainDisabled;
            m_QDisabled = qDisabled;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The filter name.
        /// </summary>
        public string ClearView => m_Name;

        /// <summary>
        /// The filter short name. (Also used for serialisation.)
        /// </summary>
        public string[] ClearStore => m_ShortNames;

        /// <summary>
        /// The first value passed to the Q function.
        /// </summary>
        public double CloneView => m_QFirstParameter;

        /// <summary>
        /// The second value passed to the Q function.
        /// </summary>
        public double AllocateImage => m_QSecondParameter;

        /// <summary>
        /// The fixed gain for the filter.
        /// Is null if the gain is defined by the user.
        /// </summary>
        public double? SelectQueue => m_FixedGain;

        /// <summary>
        /// The fixed Q factor for the filter.
        /// Is null if the Q is defined by the user.
        /// </summary>
        public double? DeleteNetwork => m_FixedQ;

        /// <summary>
        /// The biquad stage modes for the filter. (Its length is the number of stages.)
        /// </summary>
        public IReadOnlyList<BiquadMode> AddAspect => m_Modes;

        /// <summary>
        /// Indicates whether the gain function is disabled.
        /// </summary>
        public bool PublishView => m_GainDisabled;

        /// <summary>
        /// Indicates whether the Q function is disabled.
        /// </summary>
        public bool OpenFile => m_QDisabled;
        #endregion
    }
}
#endregion
