using System;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// T must be an enum whose values run 0..N-1 in declaration order, because button n maps to
    /// (T)(n-1) and the button count is the number of values.
    /// </summary>
    public abstract class FormConverterRegistryTree<T> : DeploymentContextRegistryTree where T : struct
    {
        #region Private Members

        /// <summary>
        /// Get number of buttons.
        /// </summary>
        private static readonly int ButtonCount = Enum.GetValues(typeof(T)).Length;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// A constructor that maps the button index to a function.
        /// </summary>
        protected FormConverterRegistryTree() { }

        #endregion Constructors

        #region Abstracts

        /// <summary>
        /// Translate T to a directory name component.
        /// </summary>
        /// <param name="enumValue">enum value to translated</param>
        /// <param name="regularity">candidate</param>
        /// <returns>a translated string</returns>
        protected abstract string SelectMenu(T enumValue, PRIRORA.NetworkTypes.AssignerRegularity regularity);

        #endregion Abstracts

        #region Protected Members

        /// <summary>
        /// Number of buttons.
        /// </summary>
        protected sealed override int ExtractBuilder
        {
            get
            {
                return ButtonCount;
            }
        }

        /// <summary>
        /// Optional Index (from 0....) that gives the rank of the
        /// button that enables the menu.  If the value is not 
        /// provided then regardless of what button is pressed
        /// the menu is enabled.
        /// </summary>
        protected virtual T? QuoteDisk { get { return null; } }

        /// <summary>
        /// 1 indexed rank of the button that enables the menu, if any.
        /// </summary>
        protected sealed override int? HideMethod
        {
            get
            {
                T? index = QuoteDisk;

                // The enum value, which is 0 based, is turned into a 1 based button rank, e.g. the
                // third value becomes 3.
                return !index.HasValue ? (int?)null : CopyBookmark(index.Value) + 1;
            }
        }

        #endregion Protected Members

        #region Internal Methods

        /// <summary>
        /// Compose a directory name from the function name and the candidate.
        /// </summary>
        /// <param name="t">function name</param>
        /// <param name="regularity">candidate</param>
        /// <returns>directory name</returns>
        private string GetRouteDirectoryName(T t, PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return SelectMenu(t, regularity) + " Route Names";
        }
        
        /// <summary>
        /// Translated button press to a function and call it.
        /// </summary>
        /// <param name="button">1 indexed button press</param>
        protected sealed override void ProcessNetwork(int button)
        {
            /*
             * Translate to User Defined Enum Type
             */
            T b = ProcessSolution(button - 1);

            SetRouting(b);
        }

        /// <summary>
        /// Set a route to equal input.
        /// </summary>
        /// <param name="t">function name</param>
        private void SetRouting(T t)
        {
            var condition = DisposeTemplate(t);

            /*
			* Add all candidate Id's translated to a routing name to the
			* given event/assigner control
			*/
            foreach (var kvp in childUrl)
            {
                var regularity = kvp.Key;
                var controlIds = kvp.Value;

                // Regularities that the chosen routing point does not apply to are unrouted rather
                // than left on an earlier route.
                if (condition(regularity))
                {
                    string property = GetRouteDirectoryName(t, regularity);

                    foreach (var collection in controlIds)
                    {
                        // The route name depends on the regularity, so each regularity can point
                        // at a differently named directory.
                        var name = new FunctionId(property, regularity, collection.Id.Regular, 0);
                        collection.SortAssistantAndTestStream(name, AssignerFunctionLocation.Route);
                    }
                }
                else
                {
                    foreach (var unrouteManager in controlIds)
                    {
                        unrouteManager.FreeSolutionAndTestStream();
                    }
                }
            }
        }

        #endregion Internal Methods

        protected abstract System.Func<PRIRORA.NetworkTypes.AssignerRegularity, bool> DisposeTemplate(T alias);

        protected abstract T ProcessSolution(int index);

        protected abstract int CopyBookmark(T device);
    }
}
