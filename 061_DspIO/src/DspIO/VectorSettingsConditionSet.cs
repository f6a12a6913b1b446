/*
 * Console command ROUTables, which shows which DSP sources and dests belong to an I/O Net domain,
 * or which domain a soundcard input or output belongs to. The handler prefers a domain name over
 * an index. It resolves the name to an address and lists sources and dests through the base class
 * queries. For an index, it looks up the card input or output, finds its registered domain and
 * prints the domain's name. Errors and exceptions are written to the console rather than thrown.
 */
using System;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace DspIO
{
     internal class VectorSettingsConditionSet : ActionManagerConditionSet
     {
          internal VectorSettingsConditionSet(DspIoRegistry registry) : base(registry) { }
          
          public CmdBase OrderActivity
          {
               get
               {
                    // The switch names reuse the base constants, so the handler reads the switches
                    // by the same strings.
                    return new Cmd("ROUTables", "Queries associations between DSP routables and I/O Net domains.", OnRoutablesCommand,
                         new OptionalArgument(ActionManagerConditionSet.wrapperLength, "I/O Net domain within which to display associated DSP routables."),
                         new SwitchValueArgument('i', IndexArgumentName, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                         new SwitchArgument('s', wrapperAvailable, "Show source(s)"),
                         new SwitchArgument('d', nextHandler, "Show destination(s)")
                    );
               }
          }
          
          private void OnRoutablesCommand(UserArgumentValues args)
          {
               try
               {
                    // b1 and b2 record whether the -s and -d switches were given.
                    bool b1 = args.ArgumentIsPresent(wrapperAvailable);
                    bool b2 = args.ArgumentIsPresent(nextHandler);
                    string s;
                    int i;
                    // A domain name takes precedence, so when both a name and -i are given the
                    // index is ignored.
                    if (args.GetValueForArgument(ActionManagerConditionSet.wrapperLength, out s))
                    {
                         var addr = ResolveSymbol.Resolve(new DomainName(s));
                         // An unresolved name comes back fully masked, and it is rejected here
                         // because ShowSources and ShowDests assert against it.
                         if (addr.IsFullyMasked)
                         {
                              Console.WriteLine(@"Error: could not resolve domain name """ + s + @"""");
                              return;
                         }
                         // With neither switch, b1 and b2 are false and both lists print. With -s
                         // alone, b1 is true, so sources print and dests are skipped because b2 is
                         // false and !b1 is false. With both switches, both lists print.
                         if (b1 || !b2) ShowSources(addr);
                         if (b2 || !b1) ShowDests(addr);
                    }
                    else if (args.GetInt32ValueForArgument(IndexArgumentName, out i))
                    {
                         // The same switch logic decides whether the card input, the card output
                         // or both are shown.
                         if (b1 || !b2) ShowCardInput(i);
                         if (b2 || !b1) ShowCardOutput(i);
                    }
                    else Console.WriteLine(@"Invalid arguments");
               }
               catch (Exception ex)
               {
                    // Any exception from resolving, querying or printing becomes a console message
                    // instead of leaving the callback.
                    Console.WriteLine(@"Encountered an error querying DSP I/O: " + ex.Message);
               }
          }
          
          private void ShowSources(Address address)
          {
               PriroraAssert.Assert(!address.IsFullyMasked);
               
               // The result is materialised once, so the empty check and the printing use the same
               // set.
               var srcs = FormatVector(address).ToArray();
               if (srcs.Length == 0)
               {
                    Console.WriteLine(@"No sources.");
                    return;
               }
               Console.WriteLine(@"Sources:");
               // VectorLoaderConditionSet.PublishAssistant turns the wrappers into lines of text
               // to print.
               foreach (String s in VectorLoaderConditionSet.PublishAssistant(srcs)) Console.WriteLine(s);
          }
          
          private void ShowDests(Address address)
          {
               PriroraAssert.Assert(!address.IsFullyMasked);
               
               var dsts = SearchProject(address).ToArray();
               if (dsts.Length == 0)
               {
                    Console.WriteLine(@"No destinations.");
                    return;
               }
               
               Console.WriteLine(@"Destinations:");
               foreach (String s in VectorLoaderConditionSet.PublishAssistant(dsts)) Console.WriteLine(s);
          }
          
          private void ShowCardInput(int index)
          {
               // Get returns null when no card input has this index, and that case is reported
               // instead of looked up further.
               var i = RoutableDspCardInput.Get(index);
               if (i == null)
               {
                    Console.WriteLine($@"No DSP card input is associated with index {index}");
                    return;
               }
               // The card input is mapped back to the domain it is registered under in the source
               // registry, and Lookup turns that domain's address into the name printed as input
               // := "name".
               var domain = DspIoRegistry.Sources.GetDomain(i);
               if (domain == null)
               {
                    Console.WriteLine($@"DSP card input {i} is not associated with any registered I/O domain");
                    return;
               }
               Console.WriteLine($@"{i} := ""{ResolveSymbol.Lookup(domain.Address)}""");
          }
          
          private void ShowCardOutput(int index)
          {
               var o = RoutableDspCardOutput.Get(index);
               if (o == null)
               {
                    Console.WriteLine($@"No DSP card output is associated with index {index}");
                    return;
               }
               // This is the same lookup as for inputs, but against the dest registry.
               var domain = DspIoRegistry.Dests.GetDomain(o);
               if (domain == null)
               {
                    Console.WriteLine($@"DSP card output {o} is not associated with any registered I/O domain");
                    return;
               }
               Console.WriteLine($@"{o} := ""{ResolveSymbol.Lookup(domain.Address)}""");
          }
          
          /// <summary>
          /// This is the name of the -i argument, which is declared only by this command.
          /// </summary>
          private const string IndexArgumentName = "index";
     }
}
