/*
 * A per-session WCF routing query service that creates an EditorDesignerEditorSerializer for each
 * query it opens, and also maps a subject to its domain address. MEF composition supplies the
 * optional group-names specifier. Constructing ServiceDescriptorExport stores the shared
 * GroupNamesSpecifierHolder in a static field that EnableDevice later reads. Because of that, the
 * descriptor has to be composed before any query is created.
 */
using System.ComponentModel.Composition;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Subject = PRIRORA.Routing.Remote.Subject;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     Routing query service; one instance is created per client session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class AddinLayoutEditorSerializer : XmlFileDictionaryEditorSerializer<EditorDesignerEditorSerializer>, IRoutingQueryService
    {
        #region Constructors

        public AddinLayoutEditorSerializer() : base("RoutingQueryService", traceSource)
        {
        }

        #endregion

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingQueryService");

        #region IRoutingQueryService Members

        /// <summary>
        /// A subject with no domain maps to Address.FullyMasked rather than to null.
        /// </summary>
        Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject)
        {
            var domain = ConvertSubjectToDomain(subject);
            return domain?.Address ?? Address.FullyMasked;
        }
        #endregion

        protected override EditorDesignerEditorSerializer EnableDevice(SubjectStyle subjectStyle, int id)
        {
            return new EditorDesignerEditorSerializer(this, id,
                MethodSettingsEditorSerializer.ChangeProcess(subjectStyle, this), groupNamesHolder.GroupNamesSpecifier);
        }

        #region Nested GroupNamesSpecifierHolder

        /// <summary>
        /// The Shared creation policy gives every importer the same holder. AllowDefault lets
        /// composition succeed without any ISpecifiesGroupNames export, which leaves the specifier
        /// null; EditorDesignerEditorSerializer treats that as having no group names.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class GroupNamesSpecifierHolder
        {
            private readonly ISpecifiesGroupNames groupNamesSpecifier;

            [ImportingConstructor]
            private GroupNamesSpecifierHolder([Import(AllowDefault = true)]
                                                 ISpecifiesGroupNames groupNamesSpecifier)
            {
                this.groupNamesSpecifier = groupNamesSpecifier;
            }


            public ISpecifiesGroupNames GroupNamesSpecifier
            {
                get
                {
                    return groupNamesSpecifier;
                }
            }
        }

        #endregion

        #region Nested ServiceDescriptorExport

        [Export(typeof(IDescribesService))]
        private class ServiceDescriptorExport : ServiceDescriptor<AddinLayoutEditorSerializer, IRoutingQueryService>
        {
            [ImportingConstructor]
            private ServiceDescriptorExport(GroupNamesSpecifierHolder holder)
            {
                groupNamesHolder = holder;
            }
        }

        #endregion

        /// <summary>
        /// Written by ServiceDescriptorExport's constructor and read by EnableDevice; it stays null
        /// until that composition runs.
        /// </summary>
        private static GroupNamesSpecifierHolder groupNamesHolder;
    }
}
