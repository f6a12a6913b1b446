using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Sorter
{
    /// <summary>
    /// Sort order for generic sorter.
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// The Description text is what users see for each order, so changing it changes the label
        /// but not the stored enum value.
        /// </summary>
        [Description("Ascending")]
        Ascending,
        /// <summary>
        /// Case sensitive variants are separate values, so code that checks direction must treat
        /// both ascending members alike.
        /// </summary>
        [Description("Ascending Case Sensitive")]
        AscendingCaseSensitive,
        /// <summary>
        /// Descending orders are the reverse of the matching ascending ones.
        /// </summary>
        [Description("Descending")]
        Descending,
        [Description("Descending Case Sensitive")]
        DescendingCaseSensitive
    }

    /// <summary>
    /// Indices for sorting persistent values, e.g. sort order.
    /// </summary>
    public enum SortingUserSettingProperty
    {
        /// <summary>
        /// These values index persisted sort settings, so reordering or inserting members changes
        /// which stored setting each one refers to.
        /// </summary>
        SortParameterCfg,
        SortOrderCfg
    }

    /// <summary>
    ///  Defines operations required of Sorter UI elements
    /// </summary>
    public interface IGenericSorter<TEnum>
    {
        /// <summary>
        /// What are the valid strings e.g. for display in a ComboBox, which could be bound to ValidValueNames?
        /// </summary>
        List<String> ValidValueNames { get; }

        /// <summary>
        /// The current sort order
        /// </summary>
        SortOrder SortOrder { get; }

        /// <summary>
        /// The currently used sort parameter
        /// </summary>
        TEnum SortParam { get; }

        /// <summary>
        /// Apply the given sort
        /// </summary>
        /// <param name="param">Sort to apply</param>
        void ApplySorting(TEnum param);

        /// <summary>
        /// True if the sort order is a reverse sort e.g. date descending
        /// </summary>
        bool IsReverseSort { get; }
    }
}
