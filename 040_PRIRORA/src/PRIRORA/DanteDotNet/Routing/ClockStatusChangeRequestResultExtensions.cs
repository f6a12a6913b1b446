using System.ComponentModel;
using System.Reflection;

namespace PRIRORA.DanteDotNet.Routing
{
    public static class ClockStatusChangeRequestResultExtensions
    {
        /// <summary>
        /// Any value other than Ok counts as an error, including values added later.
        /// </summary>
        public static bool IsError(this ClockStatusChangeRequestResult result) => result != ClockStatusChangeRequestResult.Ok;

        /// <summary>
        /// The result's message: its Description text, or its name when it has none.
        /// </summary>
        public static string ToDescription(this ClockStatusChangeRequestResult result)
        {
            var attribute = typeof(ClockStatusChangeRequestResult).GetField(result.ToString())?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute != null ? attribute.Description : result.ToString();
        }
    }
}
