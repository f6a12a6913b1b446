/*
 * Parses the first routing query result into a device name and patch info on the given route info.
 * The first category/name string is split on spaces. All tokens except the last two become the
 * device name, and the last two, joined by a dot, become the patch info.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
  public class FormDesigner
  {
    public FormDesigner(SeverityTraceSource tracer)
    {
      s_trace = tracer;
    }

    /// <summary>
    /// With fewer tokens than this, both device name and patch info come back empty.
    /// </summary>
    private const int columnsMin = 2 + 2; // 2 for devCat and comm + 2 min

    public void JoinAspect(SubjectAndQueryResults subjectAndQueryResults, PRIRORA.NetworkTypes.PathExportData.InputRouteInfo inputRouteInfo)
    {
      var result = subjectAndQueryResults.QueryResults.FirstOrDefault();
      // The route info is left untouched when there is no result or the first string is null.
      if (result != null)
      {
        var firstResult = GetResultStrings(result).FirstOrDefault();
        if (firstResult != null)
        {
          var splitResult = firstResult.Split(' ');
          s_trace.TraceEvent(TraceEventType.Information, 0, "RoutingQueryResultReader.ParseResult: got routing query \"{0}\"", splitResult.DetachBookmark(false, false, " "));
          inputRouteInfo.DeviceName = GetDeviceName(splitResult);
          inputRouteInfo.PatchInfo = GetPatchInfo(splitResult);
        }  
      }
    }

    private static SeverityTraceSource s_trace;
    private string GetPatchInfo(string[] inputString)
    {
      // Example: tokens [Rack, A, 3, 7] give "3.7".
      int numCategories = inputString.Length;
      if (numCategories >= columnsMin)
        return string.Format("{0}.{1}", inputString[numCategories - 2], inputString[numCategories - 1]);
      else
        return "";
    }

    private string GetDeviceName(string[] inputString)
    {
      int numCategories = inputString.Length;
      if (numCategories >= columnsMin)
      {
        string result = "";
        // For the same tokens, this loop joins the first two into "Rack A".
        for (int i = 0; i < (numCategories - 2); i++)
          result = result + inputString[i] + " ";

        return result.Trim();
      }
      else
        return "";
    }

    /// <summary>
    /// Pairs each category display name with the Name entry at the same index; a null category
    /// yields null. The sequence is lazy, so JoinAspect builds only the first string.
    /// </summary>
    private static IEnumerable<string> GetResultStrings(RoutingQueryResult subject)
    {
      string subcatName;
      string name;
      for (int i = 0; i < subject.CategoryDisplayName.Count; i++)
      {
        subcatName = subject.CategoryDisplayName[i];
        name = subject.Name[i];
        if (subcatName == null)
          yield return subcatName;
        else
          yield return subcatName + " " + name;
      }
    }

    private static IEnumerable<string> GetAllResultStrings(RoutingQueryResult subject)
    {
      return GetResultStrings(subject);
    }
  }
}
