using System;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Trivial subclass of FunctionGroup that can use a paging function to choose
    /// a function name for a "blank" function.  Define Bus as current
    /// [AssignerRegularity, Regular] and have group api set the active Bus.
    /// </summary>
    public class BusPageFunctionGroup : FunctionGroup
    {
        #region Consts

        /// <summary>
        /// Sentinel values marking fields to be filled in from the current bus;
        /// ReplaceIndexAndPrefixName also prefixes the regularity name onto the function name.
        /// </summary>
        public const int ReplaceIndex = -1;
        public const int ReplaceIndexAndPrefixName = -2;
        public const int ReplaceRegular = -1;
        public const AssignerRegularity ReplaceRegularity = AssignerRegularity.NotSet;

        #endregion

        #region Constructor

        /// <summary>
        /// Create BusPageFunctionGroup
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="pagingFunction"></param>
        public BusPageFunctionGroup(FunctionGroupId groupId, IPagingFunction pagingFunction)
            : base(groupId)
        {
            m_pagingFunction = pagingFunction;
            // Registers the group so that the paging function can push page changes through
            // OnPageChanged.
            m_pagingFunction.RegisterGroup(this);
        }

        #endregion

        #region Protected methods and properties

        protected AssignerRegularity CurBusRegularity
        {
            get { return m_curBusRegularity; }
            private set { m_curBusRegularity = value; }
        }

        protected int CurBusRegular
        {
            get { return m_curBusRegular; }
            private set { m_curBusRegular = value; }
        }

        #endregion

        #region Overrides

        protected override FunctionId MapFunctionId(FunctionId functionIdFromGroup)
        {
            // pass non ReplaceIndex / ReplaceRegular / ReplaceRegularity through unscathed
            if (functionIdFromGroup.Regularity != ReplaceRegularity &&
                functionIdFromGroup.Regular != ReplaceRegular &&
                functionIdFromGroup.Index != ReplaceIndex && functionIdFromGroup.Index != ReplaceIndexAndPrefixName)
            {
                return functionIdFromGroup;
            }

            // return NoFunction mapping if we don't have this group's regularity.  (Probably no PagedBusIndex has been assigned to this group yet)
            if (m_curBusRegularity == AssignerRegularity.NotSet)
                return m_noAssignerRegularityFunctionId;

            // compute grouped FunctionId's regularity, regular, index and name based on current AssignerRegularity
            AssignerRegularity replaceRegularity = (functionIdFromGroup.Regularity == ReplaceRegularity)
                ? m_curBusRegularity
                : functionIdFromGroup.Regularity;

            int replaceRegular = ((functionIdFromGroup.Regular == ReplaceRegular) ? m_curBusRegular : functionIdFromGroup.Regular);

            int replaceIndex = functionIdFromGroup.Index;
            string replaceName = functionIdFromGroup.Name;
            if (functionIdFromGroup.Index == ReplaceIndex || functionIdFromGroup.Index == ReplaceIndexAndPrefixName)
            {
                // The index is taken from the bus regular, not the index. For example, with a bus
                // of Aux 3, ("Send", Null, -1, -2) maps to ("AuxSend", Aux, 3, 3).
                replaceIndex = m_curBusRegular;

                if (functionIdFromGroup.Index == ReplaceIndexAndPrefixName)
                    replaceName = m_curBusRegularity.ToString() + replaceName;
            }

            return functionIdFromGroup.CloneAndModify(replaceName, replaceRegularity, replaceRegular, replaceIndex);
        }

        /// <summary>
        /// Updates cached regularity and regular from the PagingFunction
        /// </summary>
        /// <param name="curBusRegularity">current paged bus regularity</param>
        /// <param name="curBusRegular">current paged bus regular</param>
        internal void OnPageChanged(AssignerRegularity curBusRegularity, int curBusRegular)
        {
            // The bus is updated and the functions reapplied under one lock, so controls never see
            // a half-updated bus.
            lock (GroupManager.GroupContentLock)
            {
                CurBusRegularity = curBusRegularity;
                CurBusRegular = curBusRegular;

                ApplyContainedFunctionsToAllControlGroups();
            }
        }

        protected override void ShowInfo()
        {
            base.ShowInfo();
            Console.WriteLine("Paging Function: {0}", m_pagingFunction.IdString());
            Console.WriteLine("Current Paged Bus: {0} {1}", CurBusRegularity, CurBusRegular);
        }

        #endregion

        #region Private members

        /// <summary>
        /// A shared placeholder "No Function" id on the path regularity, used while no bus is
        /// paged.
        /// </summary>
        private static readonly NetworkFunctionId m_noAssignerRegularityFunctionId = new NetworkFunctionId(
                                            "No Function", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);

        private readonly IPagingFunction m_pagingFunction;
        private AssignerRegularity m_curBusRegularity = AssignerRegularity.NotSet;
        private int m_curBusRegular = -1;

        #endregion
    }
}
