using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.BulkIO.GenericControl
{
    // Controller as normally accessed by external code in an XML-driven way.
    public abstract class GlobalController : Controller, IPartImportsSatisfiedNotification
    {
        protected GlobalController ()
        {
        }

        /// <summary>
        /// Composition triggers InitControl as soon as this part's imports are satisfied, so
        /// imported fields are usable from InitControl.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied ()
        {
            this.InitControl();
        }

        // Called by the importer once all global controllers have been
        // imported, so that derived classes can complete their initialisation.
        protected internal virtual void FinishGlobalControllerInit ()
        {
        }
        
        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IServerBootstrapComponent))]
        public class Importer : InitComponentImporter<GlobalController>, IServerBootstrapComponent
        {
            [ImportingConstructor]
            private Importer ()
            {
                this.TraceConstruction();
            }

            public void TraceConstruction()
            {
                ((IServerBootstrapComponent) this).TraceConstructionExtension();
            }

            /// <summary>
            /// Runs after every global controller has been imported and initialised, giving each a
            /// second pass that may depend on the others.
            /// </summary>
            protected override void HandleImportsSatisfied ()
            {
                base.HandleImportsSatisfied();

                foreach (GlobalController e in Components)
                    e.FinishGlobalControllerInit();
            }
        }
    }
}
