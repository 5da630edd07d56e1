// Stand-in for Testably.Abstractions (not served by NuGet): IFileSystem.ZipFile() as InstallerService calls it, and
// IDirectoryInfo.File(...) and IFileInfo.WriteAllTextAsync as the scripts cache calls them.
using System.IO.Abstractions;
using System.IO.Compression;

namespace Testably.Abstractions
{
    public static class ZipFileExtensions
    {
        public static IZipFile ZipFile(this IFileSystem fileSystem) => new ZipFileWrapper(fileSystem);
    }

    /// <summary>
    /// Only this ExtractToDirectory overload exists here, while the library's IZipFile mirrors all
    /// of System.IO.Compression.ZipFile.
    /// </summary>
    public interface IZipFile
    {
        void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles);
    }

    /// <summary>
    /// Extracts through the given file system, so a test's file system sees the files too.
    /// </summary>
    internal class ZipFileWrapper(IFileSystem fileSystem) : IZipFile
    {
        public void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles)
        {
            using var stream = fileSystem.File.OpenRead(sourceArchiveFileName);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
            var root = fileSystem.Path.GetFullPath(destinationDirectoryName);
            foreach (var entry in archive.Entries)
            {
                var path = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(root, entry.FullName));
                if (!path.StartsWith(root.TrimEnd(fileSystem.Path.DirectorySeparatorChar) + fileSystem.Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    throw new IOException($"Entry '{entry.FullName}' is outside the destination folder.");
                }
                if (entry.FullName.EndsWith('/'))
                {
                    fileSystem.Directory.CreateDirectory(path);
                    continue;
                }
                fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(path)!);
                using var source = entry.Open();
                using var target = fileSystem.File.Open(path, overwriteFiles ? FileMode.Create : FileMode.CreateNew);
                // System.IO.Compression also sets each extracted file's last write time from its
                // entry, which this stub does not do.
                source.CopyTo(target);
            }
        }
    }
}

namespace System.IO.Abstractions
{
    /// <summary>
    /// File helpers ScriptsCache calls on IDirectoryInfo and IFileInfo.
    /// </summary>
    public static class DirectoryInfoExtensions
    {
        public static IFileInfo File(this IDirectoryInfo directory, string fileName)
            => directory.FileSystem.FileInfo.New(directory.FileSystem.Path.Combine(directory.FullName, fileName));

        public static Task WriteAllTextAsync(this IFileInfo file, string contents, CancellationToken cancellationToken = default)
            => file.FileSystem.File.WriteAllTextAsync(file.FullName, contents, cancellationToken);
    }
}
