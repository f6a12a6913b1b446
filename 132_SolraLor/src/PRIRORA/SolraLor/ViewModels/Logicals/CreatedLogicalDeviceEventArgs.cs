/*
 * Carries a newly created logical device together with its address as event data; both values are
 * set once, at construction.
 */
using System;
using PRIRORA.SolraLor.Logicals;

namespace PRIRORA.SolraLor.ViewModels.Logicals
{
    public class CreatedLogicalDeviceEventArgs : EventArgs
    {
        public CreatedLogicalDeviceEventArgs(LogicalDevice device, Address address)
        {
            Device = device;
            Address = address;
        }
        public LogicalDevice Device { get; private set; }
        public Address Address { get; private set; }
    }
}
