/*
 * Returns the SubHost for a console sub-host id. It first looks in a map that the Host builds once
 * in the constructor, and otherwise builds a new SubHost titled by a registered labeller or by the
 * id's default title. Created sub-hosts are not added to the map, so each call for an unmapped id
 * yields a new instance. Disposal drops the host and map references.
 */
using	System					;
using	System.Collections.Generic	;
using	PRIRORA.ConsoleIO				;
using	PRIRORA.SolraLor.Domains			;
using	PRIRORA.UtilsLib				;

namespace	ConsoleIO
{
    /// <summary>
    /// Provides the sub-hosts of a <see cref="Host"/>, creating those that are not mapped.
    /// </summary>
    internal	sealed	class	ConsoleSubHosts	:	DisposableObject
    {
        public	ConsoleSubHosts(	Host	host	)
        {
            this.host	=	host	;
            subHostsById	=	this.host	.	BuildMapOfConsoleSubHostsToIds()	;
        }

        /// <summary>
        /// The ?? falls through to CreateSubHost only when the map lookup yields null.
        /// </summary>
        public	SubHost	GetSubHost	(	SubHostID	subHostId	)	=>
                FindMappedSubHost(	subHostId	)	??	CreateSubHost	(	subHostId	)	;

        SubHost	FindMappedSubHost(	SubHostID	subHostId	)	=>
                subHostsById.TryGetValueOrDefault(	subHostId	,	null	);

        SubHost	CreateSubHost(	SubHostID	subHostId	)
        {
            var							labeller	=	Singleton<SubHostLabellersRegistry>
                    .Instance.GetLabeller(	subHostId	)	;
            // A labeller registered for the id takes precedence over the id's default title.
            var	title						=	labeller	==	null	?	subHostId.GetDefaultTitle()	:	labeller.	Title	;
            var							subHost	=	new	SubHost	(	host	,	(ushort)	subHostId	,	title	)
                { Layers	=	subHostId.GetLayers()	}	;

            return	subHost	;
        }

        protected	override	void	Dispose(	Boolean	canDisposeManagedResources	)
        {
            try
            {
                if	(	canDisposeManagedResources	)
                {
                    host	=	null	;
                    subHostsById	=	null	;
                }
            }
            finally
            {
                base.Dispose(	canDisposeManagedResources	)	;
            }
        }

        Host			host		;
        // Maps console sub-host ids to sub-hosts.
        Dictionary<SubHostID,	SubHost>			subHostsById	;
    }
}
