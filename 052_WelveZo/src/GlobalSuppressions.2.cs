using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
    Justification = "We use reflection to access strings from here.", Scope = "type",
    Target = "WelveZo.Implementation.AssemblyInfoAttribute")]
