#define ENHANCED_ROUTES

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using CmdInterp = PRIRORA.CmdInterp;


namespace PRIRORA.RoutingEngine {
  /// <summary>
  /// A thread-safe two-way map between client tags and their domains.
  /// </summary>
  /// <typeparam name="T0"></typeparam>
  internal sealed class ClientDomainMap<T0> where T0 : class {
    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

    private readonly Dictionary<T0, Domain> domainsByTag = new Dictionary<T0, Domain>();
    private readonly Dictionary<Address, T0> tagsByAddress = new Dictionary<Address, T0>();

    public ClientDomainMap() {}

    /// <summary>
    /// The client tags.
    /// </summary>
    public T0[] Tags {
      get {
        using (rwLock.Read()) {
          return domainsByTag.Keys.ToArray();
        }
      }
    }

    /// <summary>
    /// Add another client to the collection.
    /// </summary>
    /// <param name="key">The client tag.</param>
    /// <param name="domain">The client's domain.</param>
    public bool Add(T0 key, Domain domain) {
      this.rwLock.EnterWriteLock();
      try {
        if (this.domainsByTag.ContainsKey(key)) {
          throw new ArgumentException($"Key {key} is already present in collection", nameof(key));
        }

        if (tagsByAddress.ContainsKey(domain.Address)) {
          throw new ArgumentException($"Key {domain.Address} is already present in collection", nameof(domain));
        }

        this.domainsByTag.Add(key, domain);
        tagsByAddress.Add(domain.Address, key);
        return true;
      } finally {
        this.rwLock.ExitWriteLock();
      }
    }

    public bool Remove(T0 tag) {
      this.rwLock.EnterWriteLock();
      try {
        if (!this.domainsByTag.TryGetValue(tag, out var domain)) {
          return false;
        }

        this.domainsByTag.Remove(tag);
        tagsByAddress.Remove(domain.Address);

        return true;
      } finally {
        this.rwLock.ExitWriteLock();
      }
    }

    public void Remove(Dictionary<T0, Address> clients) {
      using (this.rwLock.Write()) {
        foreach (var client in clients) {
          this.domainsByTag.Remove(client.Key);
          tagsByAddress.Remove(client.Value);
        }
      }
    }

    /// <summary>
    /// Get an indication of whether the specified client exists in this collection.
    /// </summary>
    /// <param name="tag">The client tag.</param>
    public bool Contains(T0 tag) {
      this.rwLock.EnterReadLock();
      try {
        return this.domainsByTag.ContainsKey(tag);
      } finally {
        this.rwLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Try and resolve the client tag into a <see cref="Domain"/>
    /// </summary>
    /// <param name="tag">The client tag.</param>
    /// <returns>The domain, if known; otherwise, null.</returns>
    public Domain GetDomain(T0 tag) {
      this.rwLock.EnterReadLock();
      try {
        return this.domainsByTag.TryGetValue(tag, out var domain) ? domain : null;
      } finally {
        this.rwLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Try and resolve the client tag into a <see cref="Address"/>
    /// </summary>
    /// <param name="tag">The client tag.</param>
    /// <returns>The address, if known; otherwise, <see cref="Address.FullyMasked"/>.</returns>
    public Address GetAddress(T0 tag) {
      this.rwLock.EnterReadLock();
      try {
        return this.domainsByTag.TryGetValue(tag, out var domain) ? domain.Address : Address.FullyMasked;
      } finally {
        this.rwLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Scan a potential address to see if it is a client of the router, and if it is then return the tag.
    /// </summary>
    /// <param name="address">The potential client address</param>
    /// <param name="componentOffset">How many components of <paramref name="address"/> must be removed to form a qualifying parent</param>
    /// <returns>The tag, if resolved; otherwise, the default value.</returns>
    public T0 FindTag(Address address, out int componentOffset) {
      componentOffset = 0;
      this.rwLock.EnterReadLock();
      try {
        switch (address.QualifiedTo) {
        case DomainField.HostEntity:
          return tagsByAddress.TryGetValue(address, out var tag) ? tag : default;

        case DomainField.Slot:
          if (tagsByAddress.TryGetValue(address, out tag)) {
            return tag;
          }

          componentOffset = address.Component - 1;
          var parent = address.CreateNester();
          return tagsByAddress.TryGetValue(parent, out tag) ? tag : default;

        default:
          componentOffset = 0;
          return default;
        }
      } finally {
        this.rwLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Scan a potential address to see if it is a client of the router, and if it is then return the tag.
    /// </summary>
    /// <param name="address">The potential client address</param>
    /// <param name="includeParent">Indicator of whether to consider a parent address to represent a client; ignored at the host entity level.</param>
    /// <returns>The tag, if resolved; otherwise, the default value.</returns>
    public T0 FindTag(Address address, bool includeParent) {
      using (this.rwLock.Read()) {
        switch (address.QualifiedTo) {
        case DomainField.HostEntity:
          return tagsByAddress.TryGetValueOrDefault(address);

        case DomainField.Slot:
          if (tagsByAddress.TryGetValue(address, out var tag)) {
            return tag;
          }

          if (includeParent) {
            var parent = address.CreateNester();
            if (tagsByAddress.TryGetValue(parent, out tag)) {
              return tag;
            }
          }

          return default;

        default:
          return default;
        }
      }
    }
  }


  /// <summary>
  /// Provide the terminal command for making routes over a range.
  /// </summary>
  internal sealed class MakeRangeCommand {
    private const string SourceArg = "source";
    private const string DestinationArg = "destination";
    private const string MinIndexArg = "min index";
    private const string MaxIndexArg = "max index";
    private const string ClientArg = "client";
    private const string ReplaceArg = "replace";

    /// <summary>
    /// Create an instance of the command.
    /// </summary>
    /// <param name="router">The router used to make the routes.</param>
    public MakeRangeCommand(Router router) {
      this.router = router;
    }

    private readonly Router router;

    /// <summary>
    /// The terminal command for this action.
    /// </summary>
    public CmdInterp.Cmd Command {
      get {
        return new CmdInterp.Cmd("MAKERange",
                                "Make routes between contiguous sources and destinations.",
                                Execute,
                                new CmdInterp.MandatoryArgument(SourceArg,
                                                                "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                                new CmdInterp.MandatoryArgument(DestinationArg,
                                                                "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                                new CmdInterp.MandatoryArgument(MinIndexArg, "Minimum value for X."),
                                new CmdInterp.MandatoryArgument(MaxIndexArg, "Maximum value for X."),
#if ENHANCED_ROUTES
                                new CmdInterp.SwitchValueArgument('c',
                                                                  ClientArg,
                                                                  "Domain name or host ID of the client of the route (local host if not specified)"),
#endif // ENHANCED_ROUTES
                                new CmdInterp.SwitchArgument('r',
                                                             ReplaceArg,
                                                             "Whether to replace existing routes automatically if necessary."
                               ));
      }
    }

    private void Execute(CmdInterp.UserArgumentValues arguments) {
      var request = new RangeRequest();
      request.owner = this;
      try {
        if (!arguments.GetValueForArgument(SourceArg, out request.sourcePattern)) {
          PriroraAssert.Assert(false, "Source I/O argument not supplied");
        }

        if (!request.sourcePattern.Contains(".X")) {
          Console.WriteLine("Source range element not found");
        }

        if (!arguments.GetValueForArgument(DestinationArg, out request.destinationPattern)) {
          PriroraAssert.Assert(false, "Destination I/O argument not supplied");
        }

        if (!request.destinationPattern.Contains(".X")) {
          Console.WriteLine("Destination range element not found");
        }

        if (!arguments.GetInt32ValueForArgument(MinIndexArg, out request.minIndex)) {
          PriroraAssert.Assert(false, "Min index argument not supplied");
        }

        if (!arguments.GetInt32ValueForArgument(MaxIndexArg, out request.maxIndex)) {
          PriroraAssert.Assert(false, "Max index argument not supplied");
        }

#if ENHANCED_ROUTES
        if (!arguments.GetValueForArgument(ClientArg, out request.clientName)) {
          request.clientName = NetManager.Instance.LocalName;
        }
#endif // ENHANCED_ROUTES

        request.replace = arguments.ArgumentIsPresent(ReplaceArg);

        Task.Run(request.MakeRoutes);
      } catch (Exception ex) {
        Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
      }
    }

    private sealed class RangeRequest {
      public MakeRangeCommand owner;
      public int minIndex;
      public string sourcePattern;
      public string destinationPattern;
      public string clientName;
      public bool replace;
      public int maxIndex;

      internal void MakeRoutes() {
        try {
          ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
          for (var index = minIndex; index <= maxIndex; index++) {
            string source = sourcePattern.Replace(".X", $".{index}");
            string destination = destinationPattern.Replace(".X", $".{index}");
            AddressedRoutesSpecifier specifier;
            if (Address.TryParse(source, out var sourceAddress)) {
              if (!Address.TryParse(destination, out var destinationAddress)) {
                Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, this.clientName);
                return;
              }

              specifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
            } else {
              var namedSpecifier = new NamedRoutesSpecifier(new DomainName(source), new DomainName(destination)) {
#if ENHANCED_ROUTES
                ClientName = new DomainName(this.clientName),
#endif
                Layer = Layers.AV,
                ReplaceMode = this.replace ? ReplaceMode.Force : default(ReplaceMode)
              };
              var result = RouteSpecifierResolver.Resolve(this.owner.router, namedSpecifier, out specifier);
              if (result != Result.Ok) {
                Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}",
                                  source,
                                  destination,
                                  clientName,
                                  result);
                return;
              }
            }

            var results = this.owner.router.RoutingServer.MakeRoutes(specifier);
            var resultText = new StringBuilder();
            foreach (var routeResult in results) {
              resultText.Append(resultText.Length > 0 ? ", " : "").Append(routeResult);
            }

            Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, resultText);
          }
        } catch (Exception ex) {
          Console.WriteLine(" Make Routes from Terminal: {0}",
                            ex);
        } finally {
          ThreadManager.ClearDebugName();
        }
      }
    }
  } // MakeRangeCommand
}
