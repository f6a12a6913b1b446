/*
 * Exposes the routes query service over WCF with one instance per session. A MEF-exported
 * descriptor advertises the class, the constructor passes the base a service name and trace
 * source, and the EnableDevice override builds a TextFileEditorEditorSerializer from a subject
 * style and id.
 */
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     A concrete instance of RoutesService that is suppose to only be accessible over the remoting services.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed 
    class ViewScopeEditorSerializer : 
      XmlFileDictionaryEditorSerializer<TextFileEditorEditorSerializer>
    , IRoutesQueryService
    {
        /// <summary>
        /// Exported through MEF as an IDescribesService; the empty body leaves all behaviour to
        /// ServiceDescriptor.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IDescribesService))]
        class Descriptor : 
          ServiceDescriptor<ViewScopeEditorSerializer, IRoutesQueryService>
        {

        }

        #region Static Fields

        /// <summary>
        /// Static, so every per-session instance shares this one trace source.
        /// </summary>
        private static readonly SeverityTraceSource QueryTraceSource = new SeverityTraceSource("RoutesQueryService");

        #endregion

        public ViewScopeEditorSerializer()
            : base("RoutesQueryService", QueryTraceSource)
        {
        }

        protected override TextFileEditorEditorSerializer EnableDevice(SubjectStyle subjectStyle, int id)
        {
            // Passes this service, the id, and a value computed from the subject style and this
            // service.
            return new TextFileEditorEditorSerializer(this, id, MethodSettingsEditorSerializer.ChangeProcess(subjectStyle, this));
        }
    }
}
