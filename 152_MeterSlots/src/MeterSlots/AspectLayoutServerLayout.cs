using System;
using System.Collections.Generic;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// this class is used to create and access the single entry point to multiple instance per channel metering, addressable by e.g. network id
    /// </summary>
    public class AspectLayoutServerLayout
    {
        /// <summary>
        /// registered instances of this class by meter group
        /// </summary>
        private static readonly Dictionary<int, NodeLoaderServerLayout> registrations = new Dictionary<int, NodeLoaderServerLayout>();

        /// <summary>
        /// factory method
        /// </summary>
        /// <param name="settings">the data</param>
        /// <returns>to be used to register the data with this class</returns>
        public static NodeLoaderServerLayout LoadPage(ComponentSiteServerLayout settings)
        {
            // Each meter group can be registered only once; a second LoadPage call with the same
            // QuoteReference throws rather than replacing the first.
            if (registrations.ContainsKey((int)settings.QuoteReference))
            {
                throw new ArgumentException("Specified metering clashes with a registration that " +
                                            "has already occurred.");
            }
            var lRegistrationSet = new NodeLoaderServerLayout(settings);
            registrations[(int)settings.QuoteReference] = lRegistrationSet;
            return lRegistrationSet;
        }

        #region client API

        /// <summary>
        /// the meter observer function
        /// </summary>
        /// <param name="entry">the meter index</param>
        /// <returns>the signal format of the meter group</returns>
        public static PackageSiteServerLayout SearchPartition(MeterEntry entry)
        {
            // If the entry's DomainId has not been registered, this throws KeyNotFoundException;
            // only the group itself checks the meter bounds.
            return registrations[(int)entry.DomainId].DeployIcon.SignalFormat;
        }

        /// <summary>
        /// the meter observer function
        /// </summary>
        /// <param name="entry">the meter index</param>
        /// <returns>the peak meter value</returns>
        public static double DeployIcon(MeterEntry entry)
        {
            // Like the other observer functions, this lookup throws when the group is unknown, but
            // an entry outside the group's bounds returns 0.
            return registrations[(int)entry.DomainId].DisconnectAspect(entry);
        }

        /// <summary>
        /// the meter observer function
        /// </summary>
        /// <param name="entry">the meter index</param>
        /// <returns>an array of two values, the first one is the meter value, the second its peak hold value</returns>
        public static double[] PrintStub(MeterEntry entry)
        {
            return registrations[(int)entry.DomainId].QuoteReference(entry);
        }

        /// <summary>
        /// the meter observer function
        /// </summary>
        /// <param name="entry">the meter index</param>
        /// <returns>the overload status</returns>
        public static bool DisconnectAspect(MeterEntry entry)
        {
            return registrations[(int)entry.DomainId].UncheckMethod(entry);
        }

        /// <summary>
        /// the meter reader function
        /// </summary>
        /// <param name="meterNum">the number of the meter</param>
        /// <param name="meterType">the MeterType</param>
        /// <returns>the corresponding peak meter value</returns>
        public static double QuoteReference(int meterNum, int meterType)
        {
            // Always reads from group 0, and throws when no group has been registered under key 0.
            return registrations[0].DisconnectAspect(new MeterEntry((short)meterType, meterNum));
        }
        #endregion client API
    }
}
