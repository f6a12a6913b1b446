/*
 * Collects source and destination address pairs in call order; AddCommand appends one pair and
 * returns the same instance so calls chain, and RouteSpecifications hands out the live list
 * itself.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor;

namespace PatchRouting
    {
    internal class SolutionListDriveConverter
        {
        private readonly List<WindowQueueDriveConverter> routeSpecifications;

        public SolutionListDriveConverter()
            {
            routeSpecifications = new List<WindowQueueDriveConverter>();
            }

        public SolutionListDriveConverter AddCommand(Address sourceAddress, Address destAddress)
            {
            RouteSpecifications.Add(new WindowQueueDriveConverter(sourceAddress, destAddress));
            return this;
            }

        public List<WindowQueueDriveConverter> RouteSpecifications
            {
            get { return routeSpecifications; }
            }
        }
    }
