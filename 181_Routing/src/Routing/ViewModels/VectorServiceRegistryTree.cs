/*
 * A tab view model that builds the subject collection to address from one subject or several, and
 * chooses a query results picker. The choice depends on the subject style fixed at construction
 * and on whether the range selector is engaged. The IoStyle and AddressedSubjects setters notify
 * and call ProcessNetworkAndTestStream only on a real change, and AddressedSubjects also keeps
 * HasSubject in step.
 */
namespace Routing.ViewModels
{
    using PRIRORA.Routing.Remote;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;

    /// <summary>
    /// A tab-view-model aimed at support for addressing a singular subject (e.g. unicast)
    /// or a plurality of subjects (multicast).
    /// </summary>
    public class VectorServiceRegistryTree : ToolbarStreamRegistryTree
    {
        /// <summary>
        /// The style cannot change after construction. It defaults to SubjectStyle.Subject and
        /// decides both how several subjects are grouped and which picker is returned.
        /// </summary>
        public VectorServiceRegistryTree(ToolboxConverterRegistryTree results, SubjectStyle style = SubjectStyle.Subject)
            : base(results)
        {
            this.subjectStyle = style;
        }

        #region Subject Addressing

        private RoutingAssignerArgs.IoStyle subjectIoStyle;
        /// <summary>
        /// Gets or sets the ioSessionStyle
        /// </summary>
        public RoutingAssignerArgs.IoStyle SubjectIoStyle
        {
            get { return this.subjectIoStyle; }
            set
            {
                // Assigning the current value is a no-op: no notification is raised and no
                // reprocessing happens.
                if (this.subjectIoStyle != value)
                {
                    this.subjectIoStyle = value;
                    this.UncheckReferenceAndTestStream("SubjectIoStyle");
                    this.ProcessNetworkAndTestStream();
                }
            }
        }
        
        private AddressedSubject[] addressedSubjects;
        /// <summary>
        /// Gets or sets the addressedSubjects
        /// </summary>
        public AddressedSubject[] AddressedSubjects
        {
            get { return this.addressedSubjects; }
            set
            {
                // The comparison is by reference. Reassigning the same array after editing its
                // contents does nothing, while a new array with identical contents counts as a
                // change.
                if (!ReferenceEquals(this.addressedSubjects, value))
                {
                    this.addressedSubjects = value;
                    this.UncheckReferenceAndTestStream("AddressedSubjects");
                    // HasSubject is updated after the AddressedSubjects notification and before
                    // ProcessNetworkAndTestStream, so it is current when that runs. Null gives
                    // false, an empty array gives false, and one or more subjects give true.
                    this.HasSubject = this.AddressedSubjects != null &&
                        this.AddressedSubjects.Length > 0;
                    this.ProcessNetworkAndTestStream();
                }
            }
        }

        private bool hasSubject;
        /// <summary>
        /// Gets a value indicating whether the view-model has an addressed subjects
        /// </summary>
        public bool HasSubject
        {
            get { return this.hasSubject; }
            private set
            {
                if (this.hasSubject != value)
                {
                    this.hasSubject = value;
                    UncheckReferenceAndTestStream("HasSubject");
                }
            }
        }

        private readonly SubjectStyle subjectStyle;

        /// <summary>
        /// Get the subjects to associate
        /// </summary>
        protected override SubjectCollection GetSubjects()
        {
            // Null and empty are handled differently. Null yields a collection holding a null
            // subject with the current IoStyle, while an empty array yields
            // SubjectCollection.Empty and ignores IoStyle.
            if (AddressedSubjects == null)
            {
                return new SubjectCollection((Subject)null, SubjectIoStyle);
            }
            else if (AddressedSubjects.Length > 1)
            {
                // Only with two or more subjects is the constructor-time subject style passed on.
                return new SubjectCollection(AddressedSubjects, SubjectIoStyle, this.subjectStyle);
            }
            else if (AddressedSubjects.Length == 0)
            {
                return SubjectCollection.Empty;
            }
            else
            {
                // Exactly one subject is addressed on its own with the current IoStyle, without
                // the subject style.
                return new SubjectCollection(AddressedSubjects[0], SubjectIoStyle);
            }
        }

        #endregion

        #region QueryResults

        /// <summary>
        /// Gets the query results picker
        /// </summary>
        public override ReferenceResolverRegistryTree GetQueryResultsPicker()
        {
            // With RangeOfSubjects, the picker is always built from SelectedResults, and the range
            // selector's state is not consulted.
            if (this.subjectStyle == SubjectStyle.RangeOfSubjects)
            {
                return new PackageDesignerRegistryTree(this.SelectedResults);
            }
            else
            {
                // For other styles, a disengaged range selector gives a picker built on this view
                // model, and an engaged one gives a picker over QueryResults.
                if (!this.QueryResults.RangeSelector.IsEngaged)
                {
                    var setup = new PaneFactoryRegistryTree(this);

                    return setup;
                }
                else
                {
                    return new QueueDesignerRegistryTree(this.QueryResults);
                }
            }
        }
        #endregion
    }
}
