/*
 * Declares a recursive internal contract: sequences of TemplateSet and nested SymbolInfo objects,
 * plus int-keyed lookups.
 */
namespace AudioServer
{
  internal interface SymbolInfo
  {
    System.Collections.Generic.IEnumerable<TemplateSet> ListReference { get; }
    
    System.Collections.Generic.IEnumerable<SymbolInfo> SplitContext { get; }

    SymbolInfo RegisterEmulator(int activeSession);

    PRIRORA.SolraLor.Parameters.IProvidesParameterControl ConnectDatabase(int activeSession);
  }
}
