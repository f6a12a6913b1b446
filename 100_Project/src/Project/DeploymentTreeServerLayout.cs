/*
 * Reads project metadata for UI display, either from a project archive by trying two metadata
 * readers in turn, or directly from an already loaded ProjectInfo.
 */
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.ClientMgr.ClientSideMgr;
using PRIRORA.NetworkTypes;
using System;
using System.IO;

namespace Project
{
  /// <summary>
  /// Static methods to read project metadata for display in UI.
  /// </summary>
  public static class DeploymentTreeServerLayout
  {
    public static ProjectMetadata EnablePane(string zipFilePath)
    {
      PartitionLayoutServerLayout syncMetadataReader = new PartitionLayoutServerLayout();
      NodeTableServerLayout metadataReader = new NodeTableServerLayout();

      // NodeTableServerLayout is tried before PartitionLayoutServerLayout, so an archive both
      // accept is read by the first. Each reader is given the path through BatchBuildIcon before
      // FormatDialog is asked for the result.
      if (metadataReader.TestClient(zipFilePath))
      {
        metadataReader.BatchBuildIcon(zipFilePath);
        return metadataReader.FormatDialog();
      }
      if (syncMetadataReader.TestClient(zipFilePath))
      {
        syncMetadataReader.BatchBuildIcon(zipFilePath);
        return syncMetadataReader.FormatDialog();
      }

      // Neither reader accepted the archive, so the caller gets an exception rather than null.
      throw new FileNotFoundException("No valid metadata files found in " + zipFilePath);
    }

    public static bool LoadPage(string zipFilePath)
    {
      try
      {
        PartitionLayoutServerLayout syncMetadataReader = new PartitionLayoutServerLayout();
        NodeTableServerLayout metadataReader = new NodeTableServerLayout();

        // Any exception from either check makes the answer false instead of propagating.
        return metadataReader.TestClient(zipFilePath) || syncMetadataReader.TestClient(zipFilePath);
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static ProjectMetadata SearchPartition(ProjectInfo projInfo)
    {
        // SystemInfoStr always uses the fixed FS48 rate's display name, whatever projInfo holds.
        ProjectMetadata pm = new ProjectMetadata
      {
        MajorVersion = projInfo.MajorVersion,
        MinorVersion = projInfo.MinorVersion,
        SystemModel = projInfo.SystemModel,
        SavedClients = projInfo.ProxyClients,
        SystemSoftwareVersionsStr = projInfo.SystemSoftwareVersion,
        FullPathOnDisk = projInfo.FullPath,
        IsTemplateFile = projInfo.IsSystemTemplate,
        SystemInfoStr = ProjectMetadata.MakeSystemInfoStr(projInfo.SystemModel.ToString(), PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.FS48)),
      };
      return pm;
    }
  }
}
