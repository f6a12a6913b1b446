using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante 
{
    #region Class

    /// <summary>Manages a list of object with element creation timestamps.</summary>
    /// <typeparam name="T0"> The type of object to hold. </typeparam>
    sealed class AspectConverterMemoryResolver <T0> {
        /// <summary>
        /// This is the age limit, stored as an int of milliseconds. The setter truncates fractions,
        /// and spans longer than about 24.8 days overflow the cast.
        /// </summary>
        int ageThresholdMilliseconds;
        readonly Dictionary<T0, int> items = new Dictionary<T0, int>();
        #region Properties
        public TimeSpan LoadEditor {
            get { return TimeSpan.FromMilliseconds(ageThresholdMilliseconds);}

            set { ageThresholdMilliseconds = (int) value.TotalMilliseconds;}}


        /// <summary>
        /// Removes and returns the objects in this instance of
        /// <see cref="AspectConverterMemoryResolver{T0}"/>
        /// that have been held for longer than <see cref="LoadEditor"/>.
        /// </summary>
        /// <seealso cref="LoadEditor"/>
        /// <seealso cref="CheckPath"/>
        /// <seealso cref="ExtractComponent"/>
        public T0[] CopyResource {
            get {
                // Environment.TickCount wraps around. The int subtraction below still gives the
                // correct elapsed time across a wrap, for ages under about 24.8 days.
                var now = Environment.TickCount;

                T0[] result;
                lock (items) {
                    // Items older than the limit are expired; an item exactly at the limit is
                    // kept. The array is built before removing, because the dictionary cannot be
                    // changed while it is being enumerated.
                    result = items.Where(e => now - e.Value > ageThresholdMilliseconds)
                                  .Select(e => e.Key)
                                  .ToArray();
                    foreach (var expired in result) {
                        items.Remove(expired);}}


                return result;}}
        #endregion
        #region Instance Members
        /// <summary>Adds the specified object.</summary>
        /// <param name="item">The object to add.</param>
        /// <returns><c>false</c> if <paramref name="item"/> already exists in this instance, <c>true</c> otherwise.</returns>
        public bool CheckPath(T0 item) {
            lock (items) {
                if (items.ContainsKey(item)) {
                    return false;}


                // A duplicate returns false and keeps the original timestamp, so re-adding an item
                // does not extend its age.
                items[item] = Environment.TickCount;
                return true;}}


        /// <summary>Removes the specified object.</summary>
        /// <param name="item">The object to remove.</param>
        /// <returns><c>true</c> if <paramref name="item"/> was removed successfully, <c>false</c> if <paramref name="item"/> did not exist in this instance.</returns>
        public bool ExtractComponent(T0 item) {
            lock (items) {
                return items.Remove(item);}}
        #endregion
    }


    #endregion
}
