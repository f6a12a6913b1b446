namespace SolteRen.Domains
{
    /// <summary>
    /// Describes common definitions used to implement request types which are relevant to Dante domain
    /// </summary>
    public class DomainHandlerRequest : RequestWithCallback<DomainHandlerRequest>
    {
        #region Public Interfaces

        #endregion

        #region Infrastructure
        #endregion
    }
}
