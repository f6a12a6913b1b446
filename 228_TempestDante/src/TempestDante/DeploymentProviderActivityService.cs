/*
 * Creates one shared Browser and records when it was built. The browser is labelled with the
 * category header and given an information-level trace source. Its thread factory makes named
 * background threads and hands each one to ThreadManager.Add, while its in-line start callback
 * calls ThreadManager.Add with no argument. Both the browser and its build time are exposed only
 * through explicit IProvidesBrowser members.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    [Export(typeof (IProvidesBrowser))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentProviderActivityService : IProvidesBrowser
    {
        /// <summary>
        /// Serves as both the browser's name and the name of its trace source.
        /// </summary>
        public const string categoryHeader = "TempestDante.Browser";

        /// <summary>
        /// The shared browser instance
        /// </summary>
        private readonly Browser browser;

        /// <summary>
        /// I'm aware by the time we serve something, things might have changed.
        /// Sure, but at least it will be recent.
        /// </summary>
        private readonly DateTime buildTime;

        [ImportingConstructor]
        private DeploymentProviderActivityService([Import] EnvironmentAccessor environmentAccessor)
        {
            browser = new Browser(categoryHeader, environmentAccessor.Environment, new SeverityTraceSource(categoryHeader, SourceLevels.Information))
            {
                BuildBrowsingThread = (name, start) =>
                {
                    Thread thread = new Thread(start) { Name = name, IsBackground = true };
                    ThreadManager.Add(thread);
                    return thread;
                },
                StartedBrowsingInLineCallback = () => ThreadManager.Add()
            };
            // The time is local, taken once the browser object exists, and it never changes
            // afterwards.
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
}
