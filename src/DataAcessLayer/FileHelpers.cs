/*
 * Returns a file's size in bytes. It throws ArgumentException for a null, empty or whitespace
 * path, and FileNotFoundException when no file exists there, including when the path names a
 * directory.
 */
using System;
using System.IO;

namespace velneTo.DataAcessLayer
{
    internal static class FileHelpers
    {
        public static long GetFileSizeBytes(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Path is required.", nameof(path));

            var fi = new FileInfo(path);
            if (!fi.Exists)
                throw new FileNotFoundException("File not found.", path);

            return fi.Length;
        }
    }
}
