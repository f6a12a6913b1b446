/*
 * Creates a single Browser, named by the Name constant and built on the imported environment, and
 * exposes it as a shared IProvidesBrowser export together with the time it was built. The browser
 * gets a thread factory that makes background threads registered with ThreadManager. It also gets
 * a callback that registers the current thread with ThreadManager when browsing runs in line.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Provide a shared implementation of <see cref="IProvidesBrowser"/> to serve as a central point of access to this
    /// component's <see cref="Browser"/>.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IProvidesBrowser ) )]
    internal sealed class BrowsingProcessor : IProvidesBrowser
	{
		public const string Name = "TempestDante.Browser";

		private readonly Browser _browser;
        private readonly DateTime _browserBuildTime;

		[ImportingConstructor]
		private BrowsingProcessor([Import] EnvironmentAccessor environmentAccessor)
		{
			_browser = new Browser(Name, environmentAccessor.Environment, new SeverityTraceSource(Name))
			{
				BuildBrowsingThread = (name, start) =>
				{
					var result = new Thread(start) { Name = name, IsBackground = true };
					ThreadManager.Add(result);
					return result;
				},
				StartedBrowsingInLineCallback = () => ThreadManager.Add()
			};

			// DateTime.Now gives local time and is taken after the browser has been constructed.
			_browserBuildTime = DateTime.Now;
		}

		#region IProvidesBrowser Members

		Browser IProvidesBrowser.Browser
		{
			get { return _browser; }
		}

		DateTime IProvidesBrowser.BrowserBuildTime
		{
			get { return _browserBuildTime; }
		}

		#endregion
    }
}
