/*
 * Builds metadata view models for show files. Folders only get their metadata attached. Files also
 * get a short summary of model and sample rate, and full information with a software version
 * prefix, which is left out for system templates. The version is taken from the metadata's version
 * text, starting at its first digit.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class ShowfileFsNodeViewModelCreator : FsNodeViewModelCreator
    {
        public ShowfileFsNodeViewModelCreator() { }

        protected override FsNodeMetadataViewModel MakeMetaDataVm(DirItem dirItem)
        {
            var vm = new FsNodeMetadataViewModel();

            vm.Update(dirItem.ItemMetaData);

            // Folders keep a null summary and null full information.
            if (!dirItem.IsDirectoryType)
            {
                vm.SetFileInformation(BuildFileInformation(dirItem));
                vm.SetFileSummary(dirItem.ItemMetaData.ModelStr + "   " + dirItem.ItemMetaData.SampleRateStr);
            }

            return vm;
        }

        private string BuildFileInformation(DirItem dirItem)
        {
            var orderOption = "";
            // System template items get no version, so their text begins with "   Model: ".
            if (!dirItem.ItemMetaData.IsSystemTemplateItem)
                orderOption = FormatSoftwareVersion(dirItem.ItemMetaData.SystemVersionInfo);

            return orderOption + "   Model: " + dirItem.ItemMetaData.ModelStr + "   Sample rate: " + dirItem.ItemMetaData.SampleRateStr;
        }

        private string FormatSoftwareVersion(string versionInfo)
        {
            var version = "Unknown";
            versionInfo = versionInfo.Replace("\n", "");
            // Finds the first digit; for "Build V2.1 \n" the newline is removed, the index lands
            // on '2', and the trimmed result is "2.1".
            var index = versionInfo.IndexOfAny("01234567890".ToCharArray());
            if (index > -1)
            {
                version = versionInfo.Substring(index);
                // TrimEnd(null) removes trailing white space; with no digit the text stays
                // "Unknown".
                version = version.TrimEnd(null);
            }

            return "Software Version: " + version;
        }
    }
}
