using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class AssignerDictionarySizeTests
    {
        [Fact]
        public void DictionarySizesComeFromTheProcessIniFile()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var ini = IniFileManager.GetProcessIniFile();
            ini.Set("AssignerControlDictionarySize", 250);
            ini.Set("AssignerFunctionDictionarySize", 4000);

            Assert.Equal(250, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile());
            Assert.Equal(4000, AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile());
        }
    }
}
