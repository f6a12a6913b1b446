  /** \defgroup IODeviceIncludes IODevice Class Includes
   This Folder contains all the classes/files associated with an IODevice Class \ingroup SolraLor
  */
  using System;

  /** \addtogroup IODeviceIncludes
  * @{ */

  namespace PRIRORA.IODevice
  {
      /// <summary>
      /// Base class for I/O parameters with enumeration values.
      /// </summary>
      public abstract class TemplateContextServerLayout<T> : TeltanexTokenServerLayout<T, T>
          where T : struct
      {
          /// <summary>
          /// Built once for each closed type T by the static constructor, from T's enum member
          /// names, and returned by ProcessIcon as the accepted-input description.
          /// </summary>
          private static readonly string handlerID;

          static TemplateContextServerLayout()
          {
              TemplateContextServerLayout<T>.handlerID =
                  Utils.ToolboxOptionsServerLayout.SearchPartition<string>(Enum.GetNames(typeof(T)), false, true);
          }

          protected TemplateContextServerLayout(ReferenceSerializerServerLayout reframe)
              : base(reframe)
          {
          }

          /// <summary>
          /// Enum.TryParse is case-sensitive here and also accepts numeric strings, even ones that
          /// match no defined member. RequestSet runs only when parsing succeeds.
          /// </summary>
          protected internal override bool FreeTreeNode(string value)
          {
              T eValue;

              return Enum.TryParse(value, out eValue) && RequestSet(eValue);
          }

          public override string ProcessIcon
          {
              get { return TemplateContextServerLayout<T>.handlerID; }
          }

          /// <summary>
          /// Compares values through Equals on the enum, so two values match only when their
          /// underlying numbers are equal.
          /// </summary>
          protected override bool SelectComponent(T x, T y)
          {
              return x.Equals(y);
          }

          /// <summary>
          /// The raw and processed values are the same type here, so the conversion copies the
          /// value and always succeeds.
          /// </summary>
          public override bool TestVector(T preprocessed, out T controller)
          {
              controller = preprocessed;

              return true;
          }

          /// <summary>
          /// Like TestVector, this conversion is the identity and never fails.
          /// </summary>
          public override bool AttachPane(T unprocessed, out T preprocessed)
          {
              preprocessed = unprocessed;
              return true;
          }
      }
  }
  /**
  *  @}
  */
