using System.Collections.Generic;
using System.Linq ;
using PRIRORA.NetworkTypes ;

namespace PRIRORA.AssignerGroups {

    /// <summary>
    /// LINQ extension methods
    /// </summary>
    public static class TemplateContext {
        /// <summary>
        /// Build a collection of FunctionGroupIds from a collection of BasicFunction Groups
        /// </summary>
        /// <param name="groups">Collection of BasicFunctionGroups</param>
        /// <param name="name">Name to use</param>
        /// <returns>Collection of FunctionGroupIds</returns>
        public static IEnumerable<FunctionGroupId> DeployCommand(this IEnumerable<DockingPaneCollection> groups, string name) {
            // Lazy; the ids are only built when the result is enumerated, and each time it is
            // enumerated.
            return from functionGroup in groups
                   select functionGroup.PublishClient(name);
        }

        /// <summary>
        /// Build a collection of TypeInformations from a collection of BasicFunction Groups
        /// </summary>
        /// <param name="groups">Collection of BasicFunctionGroups</param>
        /// <param name="name">Name to use</param>
        /// <param name="otherName">Name to use</param>
        /// <returns>Collection of FunctionGroupIds</returns>
        public static IEnumerable<DirectoryStream.WindowAttribute> AttachFile(this IEnumerable<DockingPaneCollection> groups, string name, string otherName) {
            // Each item pairs the id made with name and the id made with otherName, both taken
            // from the same group's three parts.
            return from functionGroup in groups
                   select new DirectoryStream.WindowAttribute(functionGroup.PublishClient(name), functionGroup.PublishClient(otherName));
        }
    }
}
