/*
 * Reads the primary and secondary network interface names from an XML file in the outer
 * executable's directory and returns them as a PerNetworkResources<String>. ConnectNode loads the
 * file, checks for the config root, and asks ChangeCommand for each interface element's name
 * attribute. A missing file, a missing root or any exception yields null; errors are traced, but a
 * missing file is not.
 */
using System;
using System.Xml.Linq;

using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet
{
  internal static class StubTable
  {
    private const String ConfigFileName      = "DanteNetworkInterfaceConfig.xml";
    private const String RootElementName              = "config";
    private const String PrimaryInterfaceElementName = "primaryInterface";
    private const String SecondaryInterfaceElementName    = "secondaryInterface";
    private const String NameAttributeName             = "name";

    private static readonly SeverityTraceSource trace = new SeverityTraceSource ("NetworkInterfaceConfigurationFileParser", System.Diagnostics.SourceLevels.Information);

    public static PerNetworkResources<String> ConnectNode ()
    {
      var path = "";
      try
      {
        path = System.IO.Path.Combine (ProcessUtil.OuterExecutableDirectory, ConfigFileName);
        // A missing file is not treated as an error, so it returns null without tracing.
        if (System.IO.File.Exists (path))
        {
          var configElement = XDocument.Load (path).Element (RootElementName);
          if (configElement == null)
          {
            trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Failed to read network adapter names from config file. No root element found.");
            return null;
          }

          // Primary comes first and secondary second; an absent element or name attribute leaves a
          // null entry instead of failing.
          String[] interfaceNames = {
            ChangeCommand (configElement, PrimaryInterfaceElementName), ChangeCommand (configElement, SecondaryInterfaceElementName)
          };
          return PerNetworkResources<String>.BuildFrom (interfaceNames);
        }

        return null;
      }
      catch (Exception ex)
      {
        trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Failed to read network adapter names from config file with {0}", ex);

        return null;
      }
    }

    private static String ChangeCommand (XElement element, String elementName) => element?.Element (elementName)?.Attribute (NameAttributeName)?.Value;
  }
}
