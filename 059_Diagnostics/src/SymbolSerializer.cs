namespace PRIRORA.Diagnostics
{
    ///<summary>
    /// A callback used with a LINQ expression
    ///</summary>
    ///<param name="profile"></param>
    ///<returns></returns>
    internal delegate bool SymbolSerializer(ConfigCollection profile);
}
