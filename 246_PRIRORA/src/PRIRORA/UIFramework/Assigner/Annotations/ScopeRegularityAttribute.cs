/*
 * Declares on a class or struct which AssignerRegularity its scope has. GenerateScope throws for
 * an object without it, while ModifyScope keeps the inherited regularity.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class ScopeRegularityAttribute : Attribute
    {
        private readonly AssignerRegularity m_value;

        public ScopeRegularityAttribute(AssignerRegularity value)
        {
            m_value = value;
        }

        public AssignerRegularity Value
        {
            get { return m_value; }
        }
    }
}
