/*
 * Attaches part-number strings to code elements and reads them back from enum values, and
 * classifies tile types by their hardware features. The enum extension looks up the declared field
 * whose name matches the value and returns the string from its attribute, or an empty string. Each
 * tile-type predicate stands alone: it tests membership in its own fixed set of types, and no
 * predicate calls another.
 */
using System;
using static System.String;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The attribute may be placed on any target, which includes the enum fields that
    /// ToPriroraPartNumber reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PriroraPartNumberAttribute : Attribute
    {
        /// <summary>
        /// Gives an empty part number, the same value that Default holds.
        /// </summary>
        public PriroraPartNumberAttribute() : this(Empty)
        {
        }

        public PriroraPartNumberAttribute(string priroraPartNumber)
        {
            PriroraPartNumber = priroraPartNumber;
        }

        public string PriroraPartNumber { get; }
        /// <summary>
        /// Two attributes are equal when they are the same reference, or when the other one is this
        /// type or a subclass and its part number matches exactly under ordinal comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            PriroraPartNumberAttribute other = obj as PriroraPartNumberAttribute;
            return (other != null) && other.PriroraPartNumber.Equals(PriroraPartNumber, StringComparison.Ordinal);
        }

        /// <summary>
        /// Ordinal-equal strings have equal hashes, so this hash agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return PriroraPartNumber.GetHashCode();
        }

        /// <summary>
        /// This is true whenever the part number is empty, because Default is built with an empty
        /// string.
        /// </summary>
        public override bool IsDefaultAttribute()
        {
            return Equals(Default);
        }

        /// <summary>
        /// Built through the parameterless constructor.
        /// </summary>
        public static readonly PriroraPartNumberAttribute Default = new PriroraPartNumberAttribute();
    }

    public static partial class EnumExtensions
    {
        /// <summary>
        /// Gets the Prirora Part Number of an <see cref="Enum"/>.
        /// </summary>
        /// <param name="value">The Enum who's Prirora Part Number is being retrieved.</param>
        /// <returns>A System.String containing the Prirora Part Number for the Enum .</returns>
        /// <remarks>
        /// Code example showing how to call the ToPriroraPartNumber() extension method:
        /// string myPriroraPartNumber = myEnumVariable.ToPriroraPartNumber();
        /// </remarks>
        public static string ToPriroraPartNumber(this Enum value)
        {
            // Finds the declared enum field by name. A value with no declared field of that name
            // makes GetField return null, and such a value has no part number.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return string.Empty;
            // When an attribute type is passed in, GetCustomAttributes returns an array of that
            // type, so the cast holds. Attributes inherited from base members are ignored because
            // of the false argument.
            PriroraPartNumberAttribute[] attribs =
                (PriroraPartNumberAttribute[])
                    field.GetCustomAttributes(typeof(PriroraPartNumberAttribute), false);
            // AllowMultiple is not set on the attribute, so a field carries at most one, and index
            // 0 is the only entry.
            return attribs.Length > 0 ? attribs[0].PriroraPartNumber : string.Empty;
        }
    }
    /// <summary>
    /// The sets overlap. The master set and the focus-fader set are the same ten types. The
    /// master-fader set is that set without the three Ts masters.
    /// </summary>
    public static class TileTypeExtensions
    {
        /// <summary>
        /// Check if this is channel tile model
        /// </summary>
        /// <param name="tileType"></param>
        /// <returns>True if channel tile</returns>
        public static bool IsChannelTileType(this TileType tileType)
        {
            // Ts300Channel is a channel tile and is also counted as single-FPGA.
            return tileType == TileType.LiveChannel ||
                   tileType == TileType.BroadcastChannel ||
                   tileType == TileType.Ts300Channel;
        }

        /// <summary>
        /// Check if this is user tile model
        /// </summary>
        /// <param name="tileType"></param>
        /// <returns>True if user tile</returns>
        public static bool IsControlTileType(this TileType tileType)
        {
            // These are the same three types that HasSmallScreen accepts.
            return tileType == TileType.LiveControl ||
                   tileType == TileType.BroadcastControl ||
                   tileType == TileType.Lx50Control;
        }

        /// <summary>
        /// Check if this is master tile model
        /// </summary>
        /// <param name="tileType"></param>
        /// <returns>True if master tile</returns>
        public static bool IsMasterTileType(this TileType tileType)
        {
            // This is the same list that HasFocusFader checks.
            return tileType == TileType.L500Master ||
                   tileType == TileType.L100Master ||
                   tileType == TileType.L200Master ||
                   tileType == TileType.L300Master ||
                   tileType == TileType.L450Master ||
                   tileType == TileType.L650Master ||
                   tileType == TileType.BroadcastMaster ||
                   tileType == TileType.Ts300Master ||
                   tileType == TileType.Ts300MasterWithTiny ||
                   tileType == TileType.Ts400MasterWithTiny;
        }

        public static bool IsTcrSpecificTileType(this TileType tileType)
        {
            return tileType == TileType.BroadcastTcrPower;
        }

        public static bool IsSingleFpgaTileType(this TileType tileType)
        {
            // The three Ts masters plus Ts300Channel. Both Ts300 centre types fall inside this
            // set.
            return tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny ||
                tileType == TileType.Ts400MasterWithTiny ||
                tileType == TileType.Ts300Channel;
        }

        public static bool IsTs400CentreTileType(this TileType tileType)
        {
            return tileType == TileType.Ts400MasterWithTiny;
        }

        public static bool IsTs300CentreTileType(this TileType tileType)
        {
            // Both Ts300 master variants count, with or without the tiny screen.
            return tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny;
        }

        public static bool IsNucleusXTileType(this TileType tileType)
        {
            return tileType == TileType.NucleusX;
        }

        public static bool IsUf1TileType(this TileType tileType)
        {
            return tileType == TileType.UF1;
        }

        public static bool HasBitmapDisplays(this TileType tileType)
        {
            // Unlike the other predicates, this one defaults to true. Any value not listed here,
            // including an undefined numeric value, is reported as having bitmap displays.
            switch (tileType)
            {
                case TileType.Unknown:
                case TileType.LiveExpander:
                case TileType.LiveControl:
                case TileType.Lx50Control:
                    return false;
            }

            return true;
        }
        public static bool HasSmallScreen(this TileType tileType)
        {
            switch (tileType)
            {
                case TileType.LiveControl:
                case TileType.BroadcastControl:
                case TileType.Lx50Control:
                    return true;
            }
            return false;
        }

        public static bool HasTinyScreen(this TileType tileType)
        {
            // Only the two WithTiny masters. The same pair also appears in HasPowerStatusSwitches.
            return tileType == TileType.Ts300MasterWithTiny ||
                   tileType == TileType.Ts400MasterWithTiny;
        }

        public static bool HasStripLights(this TileType tileType)
        {
            // The master tiles L100 through L650 are included, but L500Master is not.
            switch (tileType)
            {
                case TileType.LiveControl:
                case TileType.Lx50Control:
                case TileType.L100Master:
                case TileType.L200Master:
                case TileType.L300Master:
                case TileType.L450Master:
                case TileType.L650Master:
                case TileType.BroadcastControl:
                case TileType.LiveExpander:
                case TileType.LiveMiscFuncTile:
                    return true;
            }
            return false;
        }

        public static bool HasPowerStatusSwitches(this TileType tileType)
        {
            // L450Master and L650Master are absent, although they do have strip lights.
            // BroadcastTcrPower and the two WithTiny masters are present here.
            switch (tileType)
            {
                case TileType.LiveControl:
                case TileType.Lx50Control:
                case TileType.L100Master:
                case TileType.L200Master:
                case TileType.L300Master:
                case TileType.LiveExpander:
                case TileType.BroadcastTcrPower:
                case TileType.Ts300MasterWithTiny:
                case TileType.Ts400MasterWithTiny:
                case TileType.LiveMiscFuncTile:
                    return true;
            }
            return false;
        }

        public static bool HasMasterFader(this TileType tileType)
        {
            // This excludes the Ts300 and Ts400 masters, which HasFocusFader accepts.
            return tileType == TileType.L500Master ||
                   tileType == TileType.L100Master ||
                   tileType == TileType.L200Master ||
                   tileType == TileType.L300Master ||
                   tileType == TileType.L450Master ||
                   tileType == TileType.L650Master ||
                   tileType == TileType.BroadcastMaster;
        }

        public static bool HasFocusFader(this TileType tileType)
        {
            return tileType == TileType.L500Master ||
                tileType == TileType.L100Master ||
                tileType == TileType.L200Master ||
                tileType == TileType.L300Master ||
                tileType == TileType.L450Master ||
                tileType == TileType.L650Master ||
                tileType == TileType.BroadcastMaster ||
                tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny ||
                tileType == TileType.Ts400MasterWithTiny;
        }

        public static bool HasPflButton(this TileType tileType)
        {
            // This mixes channel and master types. Both broadcast types and all Ts tiles qualify
            // except the non-tiny Ts400, for which no member exists.
            return tileType == TileType.Ts300Channel ||
                tileType == TileType.BroadcastChannel ||
                tileType == TileType.BroadcastMaster ||
                tileType == TileType.Ts300Master ||
                tileType == TileType.Ts300MasterWithTiny ||
                tileType == TileType.Ts400MasterWithTiny;
        }
    }
}
