/*
 * Pairs a meter view model with an LED switch that enables it, with property change notification.
 */
using PRIRORA.NetworkTypes;
namespace PRIRORA.UIFramework.Assigner
{
    public interface IDisableableMeterValue : System.ComponentModel.INotifyPropertyChanged
    {
        MeterViewModel MeterValue { get; }
        LedSwitchAssignerControlViewModel Enabled { get; }
    }
}
