/*
 * Provides one shared Browser for the process through MEF and records when it was built. The
 * browser is built with the environment and a trace source that has debug logging on. It is given
 * a factory for background threads and a callback for inline starts, and both pass through
 * StoreEventArgsStubLoader.QuoteOptions before browsing work runs.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
  [Export(typeof (IProvidesBrowser))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DomainStubLoader : IProvidesBrowser
  {
    public const string urlList = "TempestDante.Browser";
    readonly Browser browser;
    readonly DateTime buildTime;

    [ImportingConstructor]
    DomainStubLoader([Import] EnvironmentAccessor environmentAccessor)
    {
      var browser = new Browser(urlList, environmentAccessor.Environment,
        new SeverityTraceSource(urlList, debugLoggingEnabled: true))
      {
        BuildBrowsingThread = CreateBrowsingThread,
        StartedBrowsingInLineCallback = OnBrowsingStartedInLine
      };
      this.browser = browser;
      // Local time at construction, exposed as BrowserBuildTime.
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

    static Thread CreateBrowsingThread(string name, ThreadStart start)
    {
      // Background threads do not keep the process alive at exit.
      var thread = new Thread(start)
      {
        Name = name,
        IsBackground = true
      };
      var t = thread;
      StoreEventArgsStubLoader.QuoteOptions(t);
      return t;
    }

    static void OnBrowsingStartedInLine()
    {
      StoreEventArgsStubLoader.QuoteOptions();
    }
  }
}
