namespace IOActionManagement
{
    using PRIRORA.TalbeVik.OutputActionLib;

    /// <summary>
    ///     Represents list of output actions
    /// </summary>
    /// <typeparam name="TAction">
    ///     The type of the output action
    /// </typeparam>
    internal abstract class ControlService<TAction> :
        GroupAttribute<TAction>
        where TAction : OutputAction
    {
    }
}
