namespace Blacklight
{
#region USING_DIRECTIVES

using System;

using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;

#endregion

    /// <summary>
    ///     Base Blacklight environment that supplies a TDM scheme.
    /// </summary>
    /// <preliminary />
    internal abstract class AddinQueue : IBlacklightEnvironment
    {
        #region PROTECTED CONSTRUCTORS

        /// <summary>
        ///  Initializes a new instance of the <see cref="AddinQueue"/> class.
        /// </summary>
        protected AddinQueue()
        {
        }

        #endregion
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets the tdm scheme.
        /// </summary>
        /// <value>
        /// The tdm scheme.
        /// </value>
        public abstract TdmScheme TdmScheme
        {
            get;
        }

        #endregion

        #region EXPLICIT INTERFACE PROPERTIES

        /// <summary>
        /// Gets the sample rate status.
        /// </summary>
        /// <value>
        /// The sample rate status.
        /// </value>
        /// <exception cref="System.NotSupportedException"></exception>
        SampleRateStatus IBlacklightEnvironment.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
