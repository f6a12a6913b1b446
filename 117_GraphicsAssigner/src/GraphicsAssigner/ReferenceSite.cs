/*
 * A component set that resolves placeholder function ids against the currently paged bus. At
 * construction it hands itself to the paging function's GenerateStream. DisconnectConnection
 * records the paged regularity and regular under a shared lock. SortContext passes concrete ids
 * through unchanged, fills AudioMux regularities and -1 or -2 values from the paged state, and
 * returns a fixed "No Function" id while nothing is paged.
 */
namespace GraphicsAssigner {
    using AssignerGroups;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Runtime.CompilerServices;

    public class ReferenceSite : ComponentSet {
        /// <summary>
        /// firstOptions (-1) and activeCancel (-2) are the sentinel values SortContext looks for in
        /// an id's Regular and Index.
        /// </summary>
        public const int firstOptions = -1;
        public const int activeCancel = -2;
        public const int dataMap = -1;
        public const AssignerRegularity lastCategory = AssignerRegularity.AudioMux;

        private readonly MethodScope pagingFunction;
        /// <summary>
        /// AudioMux here means nothing is paged yet. Both paged fields are written together under
        /// the ToolbarStack lock.
        /// </summary>
        private AssignerRegularity pagedRegularity = AssignerRegularity.AudioMux;
        private int pagedRegular = -1;

        public ReferenceSite(FunctionGroupId groupId, MethodScope pagingFunction)
            : base(groupId) {
            this.pagingFunction = pagingFunction;
            this.pagingFunction.GenerateStream(this);
        }
        
        private static readonly NetworkFunctionId noFunctionId = new NetworkFunctionId("No Function", AssignerRegularity.NoFunction, 0, 0, AssignerFunctionLocation.Unknown);

        /// <summary>
        /// An id passes through only if its regularity is not AudioMux, its regular is not -1 and
        /// its index is neither -1 nor -2. Otherwise an AudioMux regularity and a -1 regular take
        /// the paged values, and an index of -1 or -2 becomes the paged regular. An index of -2
        /// also puts the paged regularity's name in front of the name. Example: with paged
        /// regularity R and regular 3, the id (AudioMux, -1, -2, "Send") becomes (R, 3, 3, R's name
        /// + "Send").
        /// </summary>
        protected override NetworkFunctionId SortContext(NetworkFunctionId id) {
            if (((id.Regularity != AssignerRegularity.AudioMux) &&
                 (id.Regular != firstOptions)) &&
                 (id.Index != firstOptions)&&
                 (id.Index != activeCancel)) {
                return id;
            }
            if (this.pagedRegularity == AssignerRegularity.AudioMux) {
                return noFunctionId;
            }
            AssignerRegularity regularity = (id.Regularity == AssignerRegularity.AudioMux) ? this.pagedRegularity : id.Regularity;
            int regular = (id.Regular == firstOptions) ? this.pagedRegular : id.Regular;
            int num2 = id.Index;
            string name = id.Name;
            if ((id.Index == firstOptions) || (id.Index == activeCancel)) {
                num2 = this.pagedRegular;
                if (id.Index == activeCancel) {
                    name = this.pagedRegularity.ToString() + name;
                }
            }
            return new NetworkFunctionId(name, regularity, regular, num2, id.Location);
        }

        /// <summary>
        /// Sets both paged fields and then calls HideXmlFile while still holding the lock.
        /// </summary>
        internal void DisconnectConnection(AssignerRegularity regularity, int num) {
            lock (ToolbarStack.nameHandle) {
                this.pagedRegularity = regularity;
                this.pagedRegular = num;
                this.HideXmlFile();
            }
        }

        /// <summary>
        /// Adds the paging function's RegisterSelection result and the paged bus to the base
        /// diagnostic console output.
        /// </summary>
        protected override void ChangeGroup() {
            base.ChangeGroup();
            Console.WriteLine("Paging Function: {0}", this.pagingFunction.RegisterSelection());
            Console.WriteLine("Current Paged Bus: {0} {1}", this.pagedRegularity, this.pagedRegular);
        }
    }
}
