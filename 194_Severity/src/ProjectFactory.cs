using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
	public class ProjectFactory : TextWriterTraceListener
	{
		/// <summary>
		/// Append does not truncate, so output goes after an existing file's end.
		/// FileShare.Read lets other processes read it meanwhile.
		/// </summary>
		public ProjectFactory(string fileName)
			: base(new FileStream(fileName,FileMode.Append,FileAccess.Write,FileShare.Read))
		{
			userDataMap = fileName;
		}
		private readonly string userDataMap;
		public string FilePath
		{
			get
			{
				return userDataMap;
			}
		}
	}
}
