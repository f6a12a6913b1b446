/*
 * Builds a single Browser in the constructor of this shared composition part and exposes it,
 * together with the time it was built, through IProvidesBrowser. Each browsing thread the Browser
 * asks for is created as a named background thread and registered with ThreadManager before it is
 * returned.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;

#region Using Directives
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
#endregion

namespace PRIRORA.TempestDante
{
	#region ViewLayoutMemoryResolver class

	/// <summary>
	/// Builds and provides the shared Browser.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBrowser))]
    sealed class ViewLayoutMemoryResolver : IProvidesBrowser
    {
        /// <summary>
        /// Used both as the browser's name and as the name of its trace source.
        /// </summary>
        public const string previousKeywords = "TempestDante.Browser";
        readonly Browser browser;

        readonly DateTime buildTime;

        [ImportingConstructor]
        ViewLayoutMemoryResolver([Import] EnvironmentAccessor initData)
        {
            browser = new Browser(
                previousKeywords, initData.Environment,
                new SeverityTraceSource(previousKeywords, SourceLevels.Information))
            {
                BuildBrowsingThread = (n, ts) =>
                {
                    // IsBackground lets the process exit without waiting for browsing threads.
                    var th = new Thread(ts) { Name = n, IsBackground = true };
                    ThreadManager.Add(th);
                    return th;
                },
                StartedBrowsingInLineCallback = ThreadManager.Add
            };
            // Local time, taken after the Browser is fully configured.
            buildTime = DateTime.Now;
        }

        Browser IProvidesBrowser.Browser
        {
            get { return browser; }
        }


        DateTime IProvidesBrowser.BrowserBuildTime
        {
            get { return buildTime; }
        }
    }

	#endregion
}
