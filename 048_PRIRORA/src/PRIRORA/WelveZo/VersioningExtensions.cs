using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Holds extension methods for handling versioning info.
    /// </summary>
    public static class VersioningExtensions
    {
        /// <summary>
        /// Returns is the <lang name="cs">Type</lang> is present in the specified version.
        /// </summary>
        /// <param name="type"><lang name="cs">Type</lang> to check</param>
        /// <param name="version">Version to check for</param>
        /// <returns><c>true</c> if available, <c>false</c> if not available, <c>null</c> if unable to determine</returns>
        public static bool? IsPresentInVersion(this Type type, Version version)
        {
            PriroraAssert.Assert(type != null);

            // Actions of all enclosing types come first, followed by the type's own actions, and
            // the history picks the latest addition and earliest deprecation across them all.
            return new VersionedActionHistory(type.GetTypeVersionedActions())
                .ResolveVersion(version);
        }

        /// <summary>
        /// Returns is the <lang name="cs">enum</lang> entry is present in the specified version.
        /// </summary>
        /// <typeparam name="TEnum"><lang name="cs">enum</lang> type of <paramref name="enumEntry"/></typeparam>
        /// <param name="enumEntry"><lang name="cs">enum</lang> entry to check</param>
        /// <param name="version">Version to check for</param>
        /// <returns><c>true</c> if available, <c>false</c> if not available, <c>null</c> if unable to determine</returns>
        public static bool? IsPresentInVersion<TEnum>(this TEnum enumEntry, Version version)
            where TEnum : struct
        {
            PriroraAssert.Assert(typeof (TEnum).IsEnum);

            // A deprecation that is not later than the addition throws ArgumentException from the
            // history constructor rather than returning null.
            return new VersionedActionHistory(enumEntry.GetVersionedActions())
                .ResolveVersion(version);
        }

        /// <summary>
        /// Returns is the member is present in the specified version.
        /// </summary>
        /// <param name="memberInfo">Member to check</param>
        /// <param name="version">Version to check for</param>
        /// <returns><c>true</c> if available, <c>false</c> if not available, <c>null</c> if unable to determine</returns>
        public static bool? IsPresentInVersion(this MemberInfo memberInfo, Version version)
        {
            PriroraAssert.Assert(memberInfo != null);

            return new VersionedActionHistory(memberInfo.GetMemberVersionedActions())
                .ResolveVersion(version);
        }

        /// <summary>
        /// Returns a dictionary of the provided enum to the generated <see cref="VersionedActionHistory"/>.
        /// </summary>
        /// <typeparam name="TEnum"><lang name="cs">enum</lang> type</typeparam>
        /// <returns>Versioned action history dictionary</returns>
        public static Dictionary<TEnum, VersionedActionHistory> GetVersionedActionHistories<TEnum>()
            where TEnum : struct
        {
            PriroraAssert.Assert(typeof (TEnum).IsEnum);

            // The type's actions are materialised once and shared by every entry's history instead
            // of being reread through reflection per entry.
            var typeVersionActions = typeof (TEnum).GetTypeVersionedActions().ToArray();
            // Enum values sharing a numeric value collapse onto the same key, so duplicates are
            // dropped before ToDictionary.
            return Enum.GetValues(typeof (TEnum))
                .Cast<TEnum>()
                .Distinct()
                .ToDictionary(enumEntry => enumEntry,
                              enumEntry => new VersionedActionHistory(typeVersionActions.Concat(enumEntry.GetEntryVersionedActions()))
                    );
        }

        /// <summary>
        /// Gets a flattened enumeration of version actions for the specified <lang name="cs">enum</lang> entry.
        /// </summary>
        /// <typeparam name="TEnum"><lang name="cs">enum</lang> type of <paramref name="enumEntry"/></typeparam>
        /// <param name="enumEntry"><lang name="cs">enum</lang> entry to get version action for</param>
        /// <returns>Enumeration of version actions</returns>
        public static IEnumerable<ISpecifiesVersionedAction> GetVersionedActions<TEnum>(this TEnum enumEntry)
            where TEnum : struct
        {
            PriroraAssert.Assert(typeof (TEnum).IsEnum);

            foreach (var attribute in typeof (TEnum).GetTypeVersionedActions())
                yield return attribute;

            foreach (var attribute in enumEntry.GetEntryVersionedActions())
                yield return attribute;
        }

        private static IEnumerable<VersionActionAttribute> GetEntryVersionedActions<TEnum>(this TEnum enumEntry)
            where TEnum : struct
        {
            // The entry name comes from ToString, so a value with no named field, such as a
            // combined flags value, makes GetField return null.
            return
                typeof (TEnum).GetField(enumEntry.ToString())
                    .GetCustomAttributes(typeof (VersionActionAttribute), false)
                    .Cast<VersionActionAttribute>();
        }

        private static IEnumerable<VersionActionAttribute> GetTypeVersionedActions(this Type type)
        {
            PriroraAssert.Assert(type != null);

            // Enclosing types are walked outermost first through recursion, so a nested type
            // inherits the range of every type around it.
            if (type.IsNested)
                foreach (var attribute in type.DeclaringType.GetTypeVersionedActions())
                    yield return attribute;

            foreach (var attribute in type.GetAttributes<VersionActionAttribute>(true))
                yield return attribute;
        }

        private static IEnumerable<VersionActionAttribute> GetMemberVersionedActions(this MemberInfo memberInfo)
        {
            PriroraAssert.Assert(memberInfo != null);

            // A member inherits its declaring type's markers, which include those of any enclosing
            // types.
            foreach (var attribute in memberInfo.DeclaringType.GetTypeVersionedActions())
                yield return attribute;

            foreach (var attribute in memberInfo.GetCustomAttributes(typeof (VersionActionAttribute)).Cast<VersionActionAttribute>())
                yield return attribute;
        }
    }
}
