/*
 * Pads domain names to a shared width so the DSP object names that follow line up in a column;
 * Align sizes that width from the list and formats every entry with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;


namespace DspIO {
    internal class DomainNameAligner {         
      ushort widestPath;

      public DomainNameAligner() {}

      public UInt16 Justification {
         get { return widestPath; }
         set { widestPath = value; }
     }

   public String Format<T>(ConfigDictionary<T> line) where T: class, ImageTypeRegistryTree {
      var name = line.DomainName.ToString();
      // Names at least as wide as the width get no padding; width 8 and name "abc" give 5 spaces,
      // then " (object)".
      var widthToFill = widestPath - name.Length;
      var  padding = widthToFill > 0 ? new String(' ', widthToFill) : String.Empty;
      return String.Format("{0}{1} ({2})", name, padding, line.DspObject);
   }


   public static IEnumerable<String> Align<T>(IList<ConfigDictionary<T>> list) 
        where T: class, ImageTypeRegistryTree {

      var widest = MenuItemTree.TestStream(list.Select (DomainNameOf<T>));
       var alignTool = new DomainNameAligner{Justification = (UInt16)widest.Length};
       // Lazy: lines are formatted only when the result is enumerated.
       return list.Select(alignTool.Format<T>);
    }


    static String DomainNameOf<T>(ConfigDictionary<T> line) where T: class, ImageTypeRegistryTree {
       return line.DomainName.ToString();
    }

}
}
