  /*
   * Provides the base for I/O parameters whose value is a boolean. Equality, parsing from text and
   * the accepted-input text are sealed, so every derived parameter behaves the same way here.
   */
  using System.ComponentModel.Composition;

  namespace PRIRORA.IODevice
  {
      /// <summary>
      /// Base class for I/O parameters with boolean values.
      /// </summary>
      public abstract class VectorLoaderServerLayout<T> : TeltanexTokenServerLayout<T, bool>
      {
          protected VectorLoaderServerLayout(ReferenceSerializerServerLayout reframe)
              : base(reframe)
          {
          }

          protected sealed override bool SelectComponent(bool x, bool y)
          {
              return x == y;
          }

          protected internal sealed override bool FreeTreeNode(string value)
          {
              bool bValue;

              // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
              // whitespace ignored. Any other text fails without calling RequestSet.
              return bool.TryParse(value, out bValue) && RequestSet(bValue);
          }

          public sealed override string ProcessIcon
          {
              get { return ClientCollectionServerLayout.nextPropStore; }
          }
      }
  }
