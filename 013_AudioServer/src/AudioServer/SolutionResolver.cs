/*
 * Identifies a solution by a SubHostID and an integer, both fixed at construction, and adds a
 * settable text name.
 */
using System.Globalization;
using PRIRORA.RoutingEngine;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.IO;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// This class is an utility to resolve the routing solutions.
    /// </summary>
    internal class SolutionResolver<THeader, TTail> : IconSetAspectToken<THeader, TTail>, PathScope
        where THeader : StreamSerializerAspectToken
        where TTail : StreamSerializerAspectToken
    {
        private readonly SubHostID queryID;
        private readonly int activeFont;
        private string sessionCache;

        public SolutionResolver(SubHostID queryID, int activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public SubHostID ShowDevice
        {
            get { return queryID; }
        }

        public int SaveStub
        {
            get { return activeFont; }
        }

        public string ReplaceToolbar
        {
            // Falls back to the integer formatted in the invariant culture when no text has been
            // set, e.g. 12 gives "12"; assigning null restores that fallback.
            get { return sessionCache ?? SaveStub.ToString(CultureInfo.InvariantCulture); }
            
            set { sessionCache = value; }
        }
    }
}
