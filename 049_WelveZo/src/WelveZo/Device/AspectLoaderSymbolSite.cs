/*
 * EventArgs that hands one Arguments instance to event handlers, read back through the SaveStream
 * property.
 */
using System;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device;

internal sealed class AspectLoaderSymbolSite : EventArgs
{
    private readonly Arguments arguments;

    public AspectLoaderSymbolSite(Arguments arguments)
    {
        this.arguments = arguments;
    }

    public Arguments SaveStream => arguments;
}
