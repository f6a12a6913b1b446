/*
 * An abstract outline context whose five concrete properties throw NotSupportedException when
 * read, while derived classes supply ProcessXmlFile and DisableBookmark.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal abstract class ImageInvokerAspectToken : OutlineContextAspectToken
    {
        public SeverityTraceSource cancelCount { get { throw new System.NotSupportedException(); } }
        public DatabaseSite LoadPlugin { get { throw new System.NotSupportedException(); } }
        public NetManager SortTemplate { get { throw new System.NotSupportedException(); } }
        public DeviceInfoAspectToken CleanOutline { get { throw new System.NotSupportedException(); } }
        public ControlContextAspectToken BatchBuildMethod { get { throw new System.NotSupportedException(); } }
        /// <summary>
        /// Both abstract members must be overridden, and they are the only values this type can
        /// return.
        /// </summary>
        public abstract HostID ProcessXmlFile { get; }
        public abstract TreeNodeSiteAspectToken DisableBookmark { get; }
    }
}
