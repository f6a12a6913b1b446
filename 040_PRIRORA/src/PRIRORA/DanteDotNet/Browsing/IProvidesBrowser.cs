/*
 * Exposes a Browser instance together with the time it was built.
 */
using System;

namespace PRIRORA.DanteDotNet.Browsing
{
    public interface IProvidesBrowser
    {
        Browser Browser { get; }
        DateTime BrowserBuildTime { get; }
    }
}
