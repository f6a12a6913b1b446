/*
 * Base for an item at an index on a card that owns a menu context. The constructor hands the
 * members to that context. UnregisterActivity pushes settings into the context wrapped in a
 * StoreServiceServerLayout, and Dispose releases it. Subclasses supply the current settings and
 * how to apply them.
 */
using PRIRORA.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    public abstract class MethodScopeServerLayout<TSettings> : DialogLoaderServerLayout
    {
        private MenuContextServerLayout menuContext;
        private int indexOnCard;

        public abstract TSettings OrderToolbar
        {
            get;
        }

        public abstract bool BuildContext(TSettings settings);

        /// <summary>
        /// The context must be non-null because it is used immediately. UnregisterActivity, by
        /// contrast, tolerates null, since Dispose clears the field.
        /// </summary>
        protected MethodScopeServerLayout(int index, MenuContextServerLayout context, GroupEventArgsServerLayout[] members)
        {
            IndexOnCard = index;
            menuContext = context;
            menuContext.NavigateTeltanex(members);
        }

        public int IndexOnCard
        {
            get => indexOnCard;
            set => indexOnCard = value;
        }

        public MenuContextServerLayout DetachPartition => menuContext;

        protected void UnregisterActivity(TSettings settings)
        {
            menuContext?.CloneToolbox(new StoreServiceServerLayout
            {
                Settings = settings
            });
        }

        /// <summary>
        /// Only an explicit dispose releases the context. Clearing the field makes repeat calls
        /// skip it, and the finally block runs the base dispose in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                var context = menuContext;

                if (context == null)
                {
                    return;
                }

                context.Dispose();
                menuContext = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
