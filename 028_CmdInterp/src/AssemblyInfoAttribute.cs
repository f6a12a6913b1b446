/*
 * Declares an attribute whose constructor accepts a string and discards it.
 */
namespace PRIRORA.CmdInterp
{
    class AssemblyInfoAttribute : System.Attribute 
    {
        public AssemblyInfoAttribute(string str)
        {
            ;
        }
    }
}
