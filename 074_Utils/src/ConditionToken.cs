namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Declares an interface with a single InsertLine operation taking any object.
    /// </summary>
    public interface ConditionToken
    {
        #region Interface

        void InsertLine(object value);

        #endregion
    }
}
