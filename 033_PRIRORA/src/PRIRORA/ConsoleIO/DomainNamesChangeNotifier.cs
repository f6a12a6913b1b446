/*
 * Collects the ids of renamed domains from the DomainsManager through a batcher and hands each
 * batch to every registered handler. The static constructor creates the log and the handler list
 * before subscribing, since the batcher uses the log and its callback walks the list. AddHandler
 * and NotifyHandlers share a lock on the list, so the list is never changed while a batch is being
 * delivered.
 */
using	System.Collections.Generic	;
using	System.Diagnostics	;
using	PRIRORA.SolraLor	;
using	PRIRORA.SolraLor.Domains	;
using	PRIRORA.Severity	;
using	PRIRORA.UtilsLib	;

namespace	PRIRORA.ConsoleIO
{
    /// <summary>
    /// Notifies domain name changes. Handlers can subscribe to receive notification of domain name changes.
    /// </summary>
    /// <seealso cref="IHandlesDomainNameChanges" />
    public	static	class	DomainNamesChangeNotifier
    {
        static	DomainNamesChangeNotifier()
        {
            log	=	new	SeverityTraceSource(	"ConsoleIO.DomainNamesChangeNotifier"	)	;
            handlers	=	new	List<IHandlesDomainNameChanges>();
            SubscribeToDomainNameChanges();
        }

        /// <summary>
        /// Handlers are never removed, and adding the same handler twice makes it notified twice
        /// per batch.
        /// </summary>
        public	static	void	AddHandler(	IHandlesDomainNameChanges	domainNameChangesHandler	)
        {
            PriroraAssert.Assert(	domainNameChangesHandler	!=	null	,	"domainNameChangesHandler != null"	)	;
            lock	(handlers)
            {
                handlers.Add(	domainNameChangesHandler	)	;
            }
        }

        static	void	SubscribeToDomainNameChanges()
        {
            DomainsManager	domainsManager	=	CoreComponentsImporter.DomainsManager	;
            PriroraAssert.Assert(	domainsManager	!=	null	,	"domainsManager != null"	)	;

            // Each DomainNameChanged event only queues the domain's id; NotifyHandlers later
            // receives the queued ids as one array.
            var	batcher	=	new	Batcher<Address>(	"RoutedDomainNamesServer"	,	log	,	NotifyHandlers	,	1000	)	;

            // Handle domain changes.
            domainsManager.DomainNameChanged	+=	(	sender,	e	)	=>	batcher.Add(	e.Id	)	;
        }

        static	void	NotifyHandlers	(	Address[]	renamedDomains	)
        {
            lock	(handlers)
            {
                log.TraceEvent(	TraceEventType.Verbose,	0,
                    $"Refreshing {handlers.Count} domain name reporters."	)	;

                // Every handler gets the same array; an exception from one handler leaves later
                // handlers unnotified for that batch.
                foreach	(var	domainNameChangesHandler	in	handlers)
                    domainNameChangesHandler.HandleDomainNameChanges(	renamedDomains	)	;
            }
        }

        static	readonly	SeverityTraceSource							log	;
        static	readonly	List<IHandlesDomainNameChanges>					handlers;
    }
}
