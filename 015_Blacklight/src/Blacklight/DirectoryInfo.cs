/*
 * Picks a TemplateQueue strategy for a TdmScheme as an extension method. It reads the global
 * Options.Options.CanLockToMadiOverBlacklight flag on each call to choose the branch. When the
 * flag is set, Legacy yields a PluginInvoker, Modern yields a SymbolToken built from the sample
 * rate, and any other scheme throws ArgumentException. When the flag is clear, Legacy yields null,
 * so callers must allow for having no strategy. Every other scheme then yields a ConfigSite built
 * from the MADI rate and the sample rate.
 */
namespace Blacklight
{
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using System;

    /// <summary>
    /// A missing SampleRate on the status is replaced by the default value of its type before it
    /// reaches SymbolToken or ConfigSite. A status with no rate therefore still produces a strategy
    /// instead of failing. The madiRate argument is passed on only in the ConfigSite case.
    /// </summary>
    internal static class DirectoryInfo
    {
        /// <summary>
        /// Select an audio status schedule strategy to use for the supplied MADI rate if necessary.
        /// </summary>
        /// <returns>The appropriate strategy that was selected.</returns>
        public static TemplateQueue AttachComponent(this TdmScheme tdmScheme, int madiRate, SampleRateStatus sampleRateStatus) => Options.Options.CanLockToMadiOverBlacklight ? tdmScheme switch
                                                                                                                                                                      {
                                                                                                                                                                          TdmScheme.Legacy => new PluginInvoker(),
                                                                                                                                                                          TdmScheme.Modern => new SymbolToken(sampleRateStatus.SampleRate ?? default),
                                                                                                                                                                          _ => throw new ArgumentException("Unexpected TdmScheme.")
                                                                                                                                                                      } : tdmScheme switch
                                                                                                                                                                          {
                                                                                                                                                                              TdmScheme.Legacy => null,
                                                                                                                                                                              _ => new ConfigSite(madiRate, sampleRateStatus.SampleRate ?? default)
                                                                                                                                                                          };
    }
}
