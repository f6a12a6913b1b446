/*
 * Declares the contracts that prepare arguments and scroll-driven types expose.
 * IRealPrepareEventArgs holds the travel, scaling and acceleration settings for a continuous
 * value. The delayed-value and restricted-autotune interfaces build on it. The selectable-names,
 * scroll and switch interfaces extend IPrepareEventArgs directly, while IRequiresScrollInput is an
 * empty marker that classes declare alongside their base type.
 */
using System.Collections.Generic;

#pragma warning disable 114

namespace PRIRORA.NetworkTypes
{
    public interface IScrollPrepareEventArgs : IPrepareEventArgs
    {
        
    }
    public interface IDelayedValuePrepareEventArgs : IRealPrepareEventArgs
    {
        short Divisor { get; set; }
        DelayType DelayType { get; set; }
    }
    public interface IRestrictedAutotunePrepareEventArgs : IRealPrepareEventArgs
    {
        /// <summary>
        /// This is an enumerable, while RestrictedRealPrepareEventArgs stores its valid values in a
        /// HashSet.
        /// </summary>
        IEnumerable<double> ValidValues { get; set; }
    }
    /// <summary>
    /// Has no members, so code can only test for it by type, as
    /// SendScrollReceiveRealPrepareEventArgs and ScrollPrepareEventArgs carry it.
    /// </summary>
    public interface IRequiresScrollInput
    {

    }

    public interface ISelectableNamedValuesPrepareEventArgs : IPrepareEventArgs
    {
        IReadOnlyList<string> StringList { get; set; }
        int SelectedStringIndex { get; set; }
        NamedValueType NamedValueType { get; set; }
    }

    /// <summary>
    /// Its members have the same names and types as the properties of RealPrepareEventArgs.
    /// </summary>
    public interface IRealPrepareEventArgs : IPrepareEventArgs
    {
        double TravelMin { get; set; }
        double TravelMax { get; set; }
        bool TravelInverted { get; set; }
        ScaleType MappingScale { get; set; }
        double AccelerateBelow { get; set; }
        double AccelerateAbove { get; set; }
        double TravelMultiplier { get; set; }
        double ScaledMin { get; set; }
        double ScaledMax { get; set; }
        bool InfiniteRotation { get; set; }
        bool TopDownVerticalTravel { get; set; }
        double Skew { get; set; }
        double NullValue { get; set; }
    }
    public interface ISwitchPrepareEventArgs : IPrepareEventArgs
    {}
}
