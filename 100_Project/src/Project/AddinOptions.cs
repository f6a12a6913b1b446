using LZ4;

#region Using directives

using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace Project
{
    /// <summary>
    /// Derives from InvalidOperationException, so handlers written for that type also catch this
    /// one.
    /// </summary>
    internal class AddinOptions : InvalidOperationException {

        #region Instance data

        /// <summary>
        /// Identifies what raised the exception. It can be changed after the exception is
        /// constructed.
        /// </summary>
        private TemplateTablePaneSite sourceElementInfo;

        #endregion

        /// <summary>
        ///     Constructs an instance with a <paramref name="message" />
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sourceElementInfo"></param>
        public AddinOptions(string message, TemplateTablePaneSite sourceElementInfo)
            : base(message) {
            SourceElementInfo = sourceElementInfo;
        }

        /// <summary>
        ///     Constructs an instance with a <paramref name="message" /> and an <paramref name="innerException" />
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sourceElementInfo"></param>
        /// <param name="innerException"></param>
        public AddinOptions(string message, TemplateTablePaneSite sourceElementInfo, Exception innerException)
            : base(message, innerException)
        {
            SourceElementInfo = sourceElementInfo;
        }

        #region Properties
        /// <summary>
        ///     Some sort of information that can be used to identify the source of the exception
        /// </summary>
        public TemplateTablePaneSite SourceElementInfo {
            get { return sourceElementInfo; }
            set { sourceElementInfo = value; }
        }

        #endregion
    }
}
