namespace NetworkAuthentication
{
  using System;

  class AssemblyInfoAttribute : Attribute
  {
    public AssemblyInfoAttribute(string str) { }
  } // End of class AssemblyInfoAttribute
} 
