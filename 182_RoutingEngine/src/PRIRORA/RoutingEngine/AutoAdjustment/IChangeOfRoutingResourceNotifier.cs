/*
 * Declares an event carrying RegistrationEventArgs of Address, and a method that takes that same
 * argument type.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using System;

namespace PRIRORA.RoutingEngine.AutoAdjustment
{
    public interface IChangeOfRoutingResourceNotifier
    {
        event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged;
        void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs);
    }
}
