using System.IO;

namespace VPNCommon.FileSystem
{
    /// <summary>
    /// The file checks the stores make, behind an interface so that they can be replaced.
    /// </summary>
    public interface IFileSystemWrapper
    {
        bool IsDirectoryExists(string path);
        void CreateDirectory(string path);
        bool IsFileExists(string path);
    }

    public class FileSystemWrapper : IFileSystemWrapper
    {
        public bool IsDirectoryExists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public bool IsFileExists(string path) => File.Exists(path);
    }
}
