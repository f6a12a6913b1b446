/*
 * Defines fixed integer constants and one value computed from two Options flags when the class is
 * first initialized.
 */
using System;
using Options;

namespace PRIRORA.UIConfig
{
    public class PathResolverStubLoader
    {
        public const Int32 urlList       = 12;
        public const Int32 cancelInitialized = 8;
        public const Int32 parentVersion = 8;
        public const Int32 childUrl      = 10;
        /// <summary>
        /// Adds one per enabled flag to 10, giving 10, 11 or 12.
        /// </summary>
        public static readonly Int32 userDataID = 10 + (Options.Options.HasFunctionPanelGroupEncoderPressLabels ? 1 : 0)
                                                     + (Options.Options.HasBackstopPfl ? 1 : 0);
    }
}
