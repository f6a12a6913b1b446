/*
 * Provides the "AttentionClearAll" option, which holds no state of its own and turns off a set of
 * registered boolean option sites when it is set to true. Other code registers sites through
 * ClearDatabase, and RequestSet(true) then sends RequestSet(false) to each of them. Both paths
 * lock the same list, so registering and clearing never overlap. The base service is built around
 * an OutlineStream that supplies the trace source and reports JoinVector as true.
 */
using PRIRORA.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// An option that, when set, clears all registered attention options.
    /// </summary>
    public sealed class DriveSet
        : OptionsService
    {
        //   All access should be lock-protected.
        private readonly System.Collections.Generic.List<OptionsSite<bool>> parentValues
            = new System.Collections.Generic.List<OptionsSite<bool>>();

        /// <summary>
        /// The trace source is not stored here; it reaches the base class only through the private
        /// OutlineStream.
        /// </summary>
        public DriveSet(SeverityTraceSource queryID)
            : base( new OutlineStream( queryID ) )
        {
        }

        public override string Name
        {
            get
            {
                return "AttentionClearAll";
            }
        }

        public override bool FormattedValue
        {
            get
            {
                // Reads are always false, so a true request acts as a one-shot trigger and does
                // not leave a stored "set" state.
                return false;
            }
        }

        public override bool RequestSet(bool value)
        {
            // A false request is refused and no registered site is touched.
            if ( !value )
                return false;

            return InsertToolbox( true );
        }

        /// <summary>
        /// Do the real action now.
        /// </summary>
        protected override bool InsertToolbox(bool queryID)
        {
            // This is the same lock that ClearDatabase takes, so the list cannot grow while it is
            // being enumerated. Each site's own return value is ignored.
            lock ( parentValues )
                foreach ( OptionsSite<bool> site in parentValues )
                    site.RequestSet( false );

            // The result is true even when no sites are registered.
            return true;
        }

        //    Implementation of ServerEditor
        //    ---------------------------

        public override void ResolveView()
        {
            NetParameter = new PRIRORA.SolraLor.Parameters.BoolParameter( Name, this );
        }

        public override bool ReplaceStub(out ushort queryID)
        {
            // Reports zero through the out value, together with success.
            queryID = 0;
            return true;
        }
        //    For internal use to make this class tie up with OutlineAttribute objects.
        //    ----------------------------------------------------------------------

        public void ClearDatabase(OptionsSite<bool>[] queryID)
        {
            // Duplicates are not filtered, so a site that is registered twice gets two false
            // requests for each trigger.
            lock ( parentValues )
                parentValues.AddRange( queryID );
        }

        private class OutlineStream
            : ActivatorQueue, EmulatorQueue
        {
            private readonly SeverityTraceSource wrapperHeader;

            public OutlineStream(SeverityTraceSource queryID)
            {
                wrapperHeader = queryID;
            }

            SeverityTraceSource EmulatorQueue.Trace
            {
                get
                {
                    return wrapperHeader;
                }
            }

            bool EmulatorQueue.JoinVector
            {
                get
                {
                    return true;
                }
            }
        }
    }
}
