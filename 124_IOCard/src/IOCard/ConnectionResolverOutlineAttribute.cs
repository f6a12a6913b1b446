/*
 * Builds one memory word per parameter on a card driver. A static table pairs each of five
 * parameter ids with a register index of the SPDIF chip and a flag. ResolveOutline walks that
 * table and asks the driver for a WordInMemory for each entry, keyed by parameter id. The table is
 * fixed and read-only, so callers need only a driver.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    using PRIRORA.IOCard.Adc;

    internal struct ConnectionResolverOutlineAttribute
    {
        private readonly DirectoryServiceOutlineAttribute lockCache;
        private readonly ParameterId lastLog;
        private readonly bool userDataMap;

        private ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute lockCache, ParameterId lastLog,
            bool userDataMap)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
        }

        /// <summary>
        /// The register indexes run from parentPath (34) to parentPath + 4 (38). Each parameter id
        /// appears once, which ToDictionary needs, because a repeated key would throw. Every entry
        /// sets the flag to false.
        /// </summary>
        private static readonly ConnectionResolverOutlineAttribute[] parentPath =
            new ConnectionResolverOutlineAttribute[]
            {
                new ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute.parentPath,
                    ParameterId.PhantomPower, false),
                new ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute.currentTimer,
                    ParameterId.Attention, false),
                new ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute.pathAvailable, ParameterId.Pad,
                    false),
                new ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute.userDataHeader,
                    ParameterId.HpfIn, false),
                new ConnectionResolverOutlineAttribute(DirectoryServiceOutlineAttribute.previousName,
                    ParameterId.Limiter, false),
            };

        public DirectoryServiceOutlineAttribute CopyBuilder
        {
            get { return lockCache; }
        }

        public ParameterId RegisterTreeNode
        {
            get { return lastLog; }
        }

        public bool OpenCondition
        {
            get { return userDataMap; }
        }

        public static Dictionary<ParameterId, WordInMemory> ResolveOutline(CardDriver lockCache)
        {
            // The driver receives the enum name of the parameter id, the register index, the flag
            // and a fixed false, in that order.
            return parentPath.ToDictionary(i => i.RegisterTreeNode,
                i => lockCache.CloneActivatorAndReplacePage(i.RegisterTreeNode.ToString(), i.CopyBuilder, i.OpenCondition, false));
        }
    }
}
