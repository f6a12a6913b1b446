/*
 * Works out at construction which hardware platform the process runs on and logs the choice at
 * Information level. Consoles in the broadcast family become BroadcastMeterbridge when the
 * executable name contains "MeterBridge", otherwise BroadcastConsole. Other consoles become
 * LiveConsole, and everything else becomes PC. SetProductPlatform can later replace the value and
 * logs it again.
 */
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.TalbeVik
{
    public class ApplicationRuntimeConfig : Singleton<ApplicationRuntimeConfig>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ApplicationRuntimeConfig", SourceLevels.Information);
        private ProductHardwarePlatform productHardwarePlatform;

        public ApplicationRuntimeConfig()
        {
            // Order matters: the console check comes first, then product family, then form name; a
            // process off a console is treated as PC.
            if (ProcessUtil.IsOnAConsole)
            {
                if (Options.Options.IsBroadcastFamily)
                {
                    // Contains is an ordinal, case-sensitive match, so an executable name holding
                    // "meterbridge" in lower case gives BroadcastConsole.
                    if (ProcessUtil.ExecutableName.Contains("MeterBridge"))
                        ProductHardwarePlatform = ProductHardwarePlatform.BroadcastMeterbridge;
                    else
                        ProductHardwarePlatform = ProductHardwarePlatform.BroadcastConsole;
                }
                else
                {
                    ProductHardwarePlatform = ProductHardwarePlatform.LiveConsole;
                }
            }
            else
            {
                ProductHardwarePlatform = ProductHardwarePlatform.PC;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Initialised ProductHardwarePlatform to {0}", ProductHardwarePlatform);
        }

        public ProductHardwarePlatform ProductHardwarePlatform
        {
            get { return productHardwarePlatform; }
            private set { productHardwarePlatform = value; }
        }

        /// <summary>
        /// The setter is private, so this is the only outside way to change the platform; any value
        /// is accepted without checks.
        /// </summary>
        public void SetProductPlatform(ProductHardwarePlatform product)
        {
            ProductHardwarePlatform = product;
            trace.TraceEvent(TraceEventType.Information, 0, "Set ProductHardwarePlatform to {0}", ProductHardwarePlatform);
        }
    }
}
