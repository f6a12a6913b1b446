/*
 * Assembly-level attribute, repeatable, whose string argument is accepted and then discarded.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
internal class AssemblyInfoAttribute : Attribute
{
    public AssemblyInfoAttribute(string str)
    {
        
    }
}
