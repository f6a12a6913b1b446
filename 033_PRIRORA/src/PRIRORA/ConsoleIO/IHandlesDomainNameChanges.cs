using	PRIRORA.SolraLor	;

namespace	PRIRORA.ConsoleIO
{
    /// <summary>
    /// Handles notification of domain name changes.
    /// </summary>
    public	interface	IHandlesDomainNameChanges
    {
        /// <summary>
        /// Called with the addresses of all domains renamed since the last batch; the array may
        /// list the same domain more than once.
        /// </summary>
        void	HandleDomainNameChanges(	Address[]	renamedDomains	)	;
    }
}
