namespace SmallScreen.Shared {
    using System;
    
    
    internal class AssemblyInfoAttribute : global::System.Attribute {
        
        public AssemblyInfoAttribute(string str) {
        }
    }
}
