/*
 * Declares an interface that exposes a read-only integer and a command token, with one event for
 * GPI state changes and another for GPO state changes.
 */
using PRIRORA.RoutingEngine;
using System;
using System.Runtime.CompilerServices;

namespace PRIRORA.GpiIO
{
    public interface IconSerializer
    {
        int EnablePane
        {
            get;
        }

        CommandToken LoadPage
        {
            get;
        }

        event EventHandler<PRIRORA.NetworkTypes.GpioLib.GpiStatesEventArgs> SearchPartition;

        event EventHandler<PRIRORA.NetworkTypes.GpioLib.GpoStatesEventArgs> DeployIcon;

    }
}
