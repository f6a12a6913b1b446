using PRIRORA.WelveZo.Implementation;

[assembly:
    global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
        Scope = "type", Target = "WelveZo.Implementation.AssemblyInfoAttribute",
        Justification = "We use reflection to access strings from here.")]
