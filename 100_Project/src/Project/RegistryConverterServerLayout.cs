/*
 * Base for file metadata readers: UncheckMethod builds a FileMetadata with notes from the zip
 * comment and a display name from the subclass hook.
 */
using System;
using System.IO;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
  public abstract class RegistryConverterServerLayout
  {
    #region Abstracts

    protected abstract string GenerateDockingPane(string path);

    #endregion

    #region Public Methods

    public virtual FileMetadata UncheckMethod(string path)
    {
      FileMetadata ret = new FileMetadata();

      UpdateDisk(ret, path);
      ShowXmlFile(ret, path);

      return ret;
    }

    #endregion

    #region Private Methods

    protected void UpdateDisk(FileMetadata ret, string path)
    {
      try
      {
        // Notes are set only when ConnectBitmap accepts the path; any exception leaves them as "".
        if (PathDictionaryServerLayout.ConnectBitmap(path))
          ret.Notes = path.GetComment();
      }
      catch (Exception)
      {
        ret.Notes = "";
      }
	}

    protected void ShowXmlFile(FileMetadata ret, string path)
    {
      // Missing files keep their full file name, extension included, because the hook runs only
      // for existing files.
      if (File.Exists(path))
        ret.DisplayName = GenerateDockingPane(Path.GetFileName(path));
      else
        ret.DisplayName = Path.GetFileName(path);
    }

    #endregion
  }
}
