using System;

[assembly: MadiBridge.AssemblyInfo(
  str: "Main"
)]

namespace MadiBridge {
    internal class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) {
        }
    }
}
