/*
 * Holds the routing subjects carried by a configuration value, and deep-copies them when the value
 * is cloned.
 */
namespace PRIRORA.Routing.NetworkClient
{
    using NetworkTypes;

    public class RoutingConfigValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// A shared default instance. Since it is static, it is to be
        /// treated as *read only*.
        /// </summary>
        public static readonly RoutingConfigValueEventArgs Default = new RoutingConfigValueEventArgs();

        private NetworkTypes.Routing.SubjectCollection subjects;

        public NetworkTypes.Routing.SubjectCollection Subjects
        {
            get
            {
                return subjects;
            }

            set
            {
                subjects = value;
            }
        }

        /// <summary>
        /// The clone gets its own deep copy of the subject collection, so changing subjects on one
        /// instance does not touch the other; a null collection is not copied.
        /// </summary>
        public override object Clone()
        {
            RoutingConfigValueEventArgs clone = (RoutingConfigValueEventArgs)base.Clone();
            var subjectsObj = this.Subjects;
            if (subjectsObj != null)
            {
                clone.Subjects = (NetworkTypes.Routing.SubjectCollection)subjectsObj.DeepClone();
            }
            return clone;
        }
    }
}
