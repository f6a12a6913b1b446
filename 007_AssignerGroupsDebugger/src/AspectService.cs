namespace AssignerGroups.Debugger
{
    interface AspectService
    {
        /// <summary>
        /// Read-only value; implementers choose how it is derived.
        /// </summary>
        int IncreaseSolution { get;}
        int FormatActivator { get;}
    }
}
