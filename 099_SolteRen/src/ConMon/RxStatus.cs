namespace SolteRen.ConMon
{
    /// <summary>
    /// Not the same type as SolteRen.RxStatus: it has no byte backing and uses different numbers
    /// for the same names, such as NoConnection = 258 here.
    /// </summary>
    public enum RxStatus
    {
        None          = 0,
        Preparing     = 1, 
        Resolved      = 2, 
        Unresolved    = 16, 
        Unicast       = 17, 
        Multicast     = 18, 
        Domain        = 19, 
        /// <summary>
        /// The 257 and up group sits apart from the lower status values, which are 0 to 19.
        /// </summary>
        CommsError    = 257, 
        NoConnection  = 258, 
        InvalidReply  = 259,
        Policy        = 260, 
        TxNoChannel   = 272
    }
}
