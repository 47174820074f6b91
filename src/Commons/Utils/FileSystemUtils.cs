using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class FileSystemUtils
    {
        public static bool FileExist(string path)
        {
            return File.Exists(path);
        }
    }
}
