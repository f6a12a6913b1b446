/*
 * Builds the I/O names card by card, one block of IOPerCard names for each entry in
 * Constants.IOCardNamePrefixes. Subclasses supply only the per-index text. ApplyNames writes the
 * names onto existing I/Os, and GetNames can also feed builders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;

namespace LocalIO
{
   /// <summary>
   /// Generates the names of the I/Os on each card.
   /// </summary>
   abstract class IoNameGenerator
   {
      int ioPerCard;
      int componentsPerIo;

      public int IOPerCard
      {
         get { return ioPerCard; }
         set { ioPerCard = value; }
      }

      public int ComponentsPerIO
      {
         get { return componentsPerIo; }
         set { componentsPerIo = value; }
      }

      [SuppressMessage("Sonar", "S2062: Use 'string.IsNullOrEmpty' in the predicate instead to verify the length before doing a string comparison",
         Justification = "This is a warning for non-CLR IEnumerable")]
      public void ApplyNames(DeviceIOCollection parentIoModel, bool verbose)
      {
         string[] names = GetNames(verbose).ToArray();

         // Inputs and outputs are each zipped from the first name, so input k and output k get the
         // same name. Zip stops at the shorter sequence, so surplus I/Os keep their current names.
         foreach (var x in new IEnumerable<DeviceIO>[] { parentIoModel.Inputs, parentIoModel.Outputs }
            .Select(c => c.Select(i => i.NetIO))
            .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name })))
         {
            x.io.Name = x.name;
         }
      }

      /// <summary>
      /// The card at prefix position i covers indices i*IOPerCard up to (i+1)*IOPerCard-1. With
      /// four per card, the second card covers 4 to 7.
      /// </summary>
      public IEnumerable<string> GetNames(bool active) =>
         Constants.IOCardNamePrefixes.SelectMany((rootId, i) => Enumerable.Range(i * IOPerCard, IOPerCard)
            .Select(GetName)
            .Select(nn => active ? (rootId + nn) : nn));

      protected abstract string GetName(int index);
   }
}
