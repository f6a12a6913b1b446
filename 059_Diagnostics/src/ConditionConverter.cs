/*
 * Stores a profile creation time and a TemplateCollection given at construction; the time is
 * readonly and MethodCalls can be set only inside the class.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    class ConditionConverter
    {
        public ConditionConverter(System.DateTime profileCreation, TemplateCollection methodCalls)
        {
            MethodCalls = methodCalls;
            this.ProfileCreation = profileCreation;
        }

        public TemplateCollection MethodCalls { get; private set; }
        public readonly System.DateTime ProfileCreation;
    }
}
