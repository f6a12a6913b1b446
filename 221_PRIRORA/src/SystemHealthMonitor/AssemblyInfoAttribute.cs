namespace SystemHealthMonitor {
    class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) {
            
        }

    }

}
