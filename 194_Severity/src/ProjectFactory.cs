using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
	public class ProjectFactory : TextWriterTraceListener
	{
		/// <summary>
		/// OpenOrCreate does not truncate, so an existing file is overwritten from its start.
		/// FileShare.Read lets other processes read it meanwhile.
		/// </summary>
		public ProjectFactory(string fileName)
			: base(new FileStream(fileName,FileMode.OpenOrCreate,FileAccess.Write,FileShare.Read))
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
