/*
 * Routing view model whose subjects come from an AddressedSubjects array and an IoStyle. Changing
 * either property raises a change notification and re-resolves the subjects through the base
 * class. GetSubjects picks the collection shape by array length. GetQueryResultsForRouting picks a
 * helper depending on whether range selection is engaged in the domain lists.
 */
namespace Routing.ViewModels
{
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.NetworkTypes.Routing;
	using System.Linq;
	using Utils;

    public class SelectionManagerServerLayout
        :
            DialogEditorServerLayout
    {
		private IoStyle subjectIoStyle;
		private AddressedSubject[] addressedSubjects;

		public SelectionManagerServerLayout()
		{}

		public IoStyle SubjectIoStyle
		{
			get { return subjectIoStyle; }

			set
			{
				if (subjectIoStyle == value)
				{
					return;
				}

				subjectIoStyle = value;
				((TemplateOptionsServerLayout)this).RebuildFunction("SubjectIoStyle");

				this.ResolveAspect();
			}
		}

		public AddressedSubject[] AddressedSubjects
		{
			get { return addressedSubjects; }

			set
			{
				// Compared by reference, so assigning a new array with the same contents still
				// triggers a refresh.
				if (object.ReferenceEquals(addressedSubjects, value))
                {
                    return;
                }

				addressedSubjects = value;
                ((TemplateOptionsServerLayout)this).RebuildFunction("AddressedSubjects");

				// True only for a non-null array with at least one element; both null and an empty
				// array give false.
				this.HasSubject = this.AddressedSubjects != null && this.AddressedSubjects.Length > 0;

				this.ResolveAspect();
			}
		}

		private bool hasSubject;

		public bool HasSubject
		{
			get { return hasSubject; } 

			private set
			{
				if (hasSubject == value)
				{
					return;
				}

				hasSubject = value;
				((TemplateOptionsServerLayout)this).RebuildFunction("HasSubject");
			}
		}

        protected override SubjectCollection GetSubjects()
        {
            if (this.AddressedSubjects == null)
            {
				// A null array still yields a collection, built around a null subject, unlike an
				// empty array, which gives Empty.
				return new SubjectCollection((Subject)null, this.SubjectIoStyle, 0);
            }

            // Only arrays of two or more subjects get the Transit style; a single subject uses the
            // single-subject constructor below.
            if (this.AddressedSubjects.Length > 1)
            {
				return new SubjectCollection(this.AddressedSubjects, this.SubjectIoStyle, SubjectStyle.Transit, 0);
            }

            // An empty array gives the Empty sentinel, so Enabled is false.
            if (this.AddressedSubjects.Length == 0)
            {
				return SubjectCollection.Empty;
            }

			// Exactly one subject remains here.
			return new SubjectCollection(this.AddressedSubjects[0], this.SubjectIoStyle, 0);
        }

		protected override System.Collections.Generic.IEnumerable<RoutingQueryResult> GetQueryResultsForRouting(bool exhaustive)
        {
            // ToArray runs inside each using block, so the results are fully read before the
            // helper is disposed.
            if (this.DomainLists.RangeSelectionIsEngaged)
            {
                using (var helper = new ActivatorLayoutServerLayout(this.DomainLists)) { return helper.DisableContext(exhaustive).ToArray(); }
            }

            using (var helper = new DiskQueueServerLayout(this))
            { return helper.DisableContext(exhaustive).ToArray(); }
        }
    }
}
