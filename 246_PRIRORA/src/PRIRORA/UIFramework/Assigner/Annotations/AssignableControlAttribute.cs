/*
 * Marks a property with a control name and an optional function name. The second constructor works
 * out the function name from any object plus an optional suffix.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AssignableControlAttribute : Attribute
    {
        private readonly string m_controlName;
        private readonly string m_functionName;

        public AssignableControlAttribute(string controlName, string functionName = null)
        {
            m_controlName = controlName;
            m_functionName = functionName;
        }

        public AssignableControlAttribute(string controlName, object functionNameProvider,
                                          string functionNameSuffix = null) :
                this(controlName, BuildFunctionName(functionNameProvider, functionNameSuffix))
        {
        }

        private static string BuildFunctionName(object provider, string suffix)
        {
            // Joins the provider's full runtime type name, a dot, the provider's ToString text and
            // the suffix. A null suffix adds nothing, so an enum value Gain of type N.Mode with
            // suffix "L" gives "N.Mode.GainL". A null provider fails on GetType.
            return provider.GetType() + "." + provider + (suffix ?? string.Empty);
        }

        public string ControlName
        {
            get { return m_controlName; }
        }

        public string FunctionName
        {
            get { return m_functionName; }
        }
    }
}
