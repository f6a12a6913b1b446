namespace PRIRORA.DanteDotNet.Routing
{
    public static class ClockStatusChangeRequestResultExtensions
    {
        /// <summary>
        /// Any value other than Ok counts as an error, including values added later.
        /// </summary>
        public static bool IsError(this ClockStatusChangeRequestResult result) => result != ClockStatusChangeRequestResult.Ok;
    }
}
