/*
 * Abstract Updater subclass that hands its VersionDataCache straight to the base constructor. It
 * overrides VersionedComponentType so that reading it throws NotSupportedException.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    /// <summary>
    /// Code that reads VersionedComponentType through an Updater fails for derived types, unless
    /// they override it again.
    /// </summary>
    internal abstract class StreamTypeConditionSet : PRIRORA.UIFramework.Assigner.Versioning.Updater
    {
        /// <summary>
        /// Constructor for StreamType
        /// </summary>
        /// <param name="dataCache"></param>
        protected StreamTypeConditionSet(VersionDataCache dataCache) : base(dataCache)
        {
        }

        /// <summary>
        /// VersionedComponent type
        /// </summary>
        public override Type VersionedComponentType { get { throw new NotSupportedException(); } }
    }
}
