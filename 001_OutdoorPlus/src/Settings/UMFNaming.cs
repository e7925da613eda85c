using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OutdoorPlus.Settings
{
    /// <summary>
    /// Every value is read from the executing assembly's attributes and is an empty string, never
    /// null, when the attribute or key is absent.
    /// </summary>
    public static class UMFNaming
    {
        public static string Title =>
            GetAttribute<AssemblyTitleAttribute>()?.Title ?? "";

        public static string Company =>
            GetAttribute<AssemblyCompanyAttribute>()?.Company ?? "";

        public static string Description =>
            GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";

        public static string Version =>
            Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";

        public static string Keyword1 =>
            GetAssemblyMetadata("Keyword1");

        public static string Keyword2 =>
            GetAssemblyMetadata("Keyword2");

        public static string Keyword3 =>
            GetAssemblyMetadata("Keyword3");

        /// <summary>
        /// Metadata keys are matched exactly and case-sensitively, so this key must be spelled
        /// "icon" in the project metadata.
        /// </summary>
        public static string Icon =>
            GetAssemblyMetadata("icon");

        public static string ProjectUrl =>
            GetAssemblyMetadata("PackageProjectUrl");

        private static T? GetAttribute<T>() where T : Attribute =>
            (T?)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));

        /// <summary>
        /// If a key appears more than once, the first attribute found wins.
        /// </summary>
        private static string GetAssemblyMetadata(string key) =>
            Assembly.GetExecutingAssembly()
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == key)?.Value ?? "";


        /// <summary>
        /// The static constructor runs once, on first use of this type.
        /// </summary>
        public static class UMFPath
        {
            static UMFPath()
            {
                int levelsUp = 4;

                // Appending four ".." segments and then calling GetFullPath collapses them. For
                // example, C:\p\q\r\s\t\bin\ becomes C:\p\q.
                string root = Path.GetFullPath(Path.Combine(
                    new[] { AppContext.BaseDirectory }
                        .Concat(Enumerable.Repeat("..", levelsUp))
                        .ToArray()
                ));


                // TryCreateFolderIfAbsent catches its own exceptions, so a failed folder creation
                // sets Resolved to false instead of escaping the static constructor as a
                // TypeInitializationException.
                if (PathExtensions.TryCreateFolderIfAbsent(root))
                {
                    SetupPath(root);
                    Resolved = true;
                }
                else
                    Resolved = false;
            }

            public static bool Resolved { get; }
            public static string Root1 { get; }

            private static void SetupPath(string root)
            {
            }

        }
    }


    /// <summary>
    /// Provides extension methods for safely handling file and directory path strings in C#,
    /// including validation, creation, and existence checks without throwing exceptions.
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Searches for files in the specified folder with the given extension and optional search scope.
        /// </summary>
        /// <param name="folder">The target folder path.</param>
        /// <param name="extension">The file extension to filter by.</param>
        /// <param name="searchOption">Specifies whether to search the current folder or all subfolders.</param>
        /// <returns>An enumerable collection of matching file paths. Returns an empty list if the folder does not exist.</returns>
        public static IEnumerable<string> SearchFiles(this string folder, string extension, SearchOption searchOption = SearchOption.AllDirectories)
        {
            // A missing or invalid folder returns an empty list, never null.
            if (!IsExistingFolder(folder)) return new List<string>();

            folder = folder.TrimEnd('\\'); // Remove trailing backslash

            // The extension is used as a search pattern, so callers pass the wildcard form such as
            // "*.csv".
            return Directory.GetFiles(folder, extension, searchOption);
        }


        /// <summary>
        /// Checks whether the given path represents a writable file path, 
        /// or can be created if the directory doesn't exist.
        /// </summary>
        /// <param name="filePath">The file path to validate.</param>
        /// <returns>True if the path is valid and a file can be written there; otherwise, false.</returns>
        public static bool IsWritableFilePath(this string filePath)
        {
            // This check can create the parent directory as a side effect. A root path has no
            // directory name, so it returns false.
            return !string.IsNullOrEmpty(filePath)
                && filePath.Length > 0
                && Path.GetInvalidPathChars().All(c => !filePath.Contains(c))
                && TryCreateFolderIfAbsent(Path.GetDirectoryName(filePath));
        }
        /// <summary>
        /// Checks if the specified folder exists in the file system.
        /// </summary>
        /// <param name="folder">The folder path.</param>
        /// <returns>True if the folder exists; otherwise, false.</returns>
        public static bool IsExistingFolder(this string folder)
        {
            // Invalid characters are rejected before any file system call, so malformed strings
            // give false instead of an exception.
            if (folder == null || folder.Length == 0 ||
                Path.GetInvalidPathChars().Any(c => folder.Contains(c)))
                return false;

            try
            {
                return Directory.Exists(folder);
            }
            catch { return false; }
        }

        /// <summary>
        /// Attempts to create the specified folder if it doesn't exist.
        /// </summary>
        /// <param name="folder">The folder path to create.</param>
        /// <returns>True if the folder exists or was created successfully; otherwise, false.</returns>
        public static bool TryCreateFolderIfAbsent(this string folder)
        {
            if (folder == null || folder.Length == 0 ||
                Path.GetInvalidPathChars().Any(c => folder.Contains(c)))
                return false;

            try
            {
                if (Directory.Exists(folder))
                    return true;

                // CreateDirectory also creates any missing intermediate folders.
                Directory.CreateDirectory(folder);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Checks if a file exists at the given path.
        /// </summary>
        /// <param name="filePath">The file path to check.</param>
        /// <returns>True if a file exists at the specified path; otherwise, false.</returns>
        public static bool IsExistingFilePath(this string filePath)
        {
            if (filePath == null || filePath.Length == 0) return false;

            try { return File.Exists(filePath); }
            catch { return false; }
        }

        /// <summary>
        /// Tries to convert the string into a valid Uri.
        /// </summary>
        /// <param name="url">The potential URL string.</param>
        /// <param name="uri">The output Uri if valid.</param>
        /// <returns>True if the string is a valid Uri; otherwise, false.</returns>
        public static bool AsValidURL(this string url, out Uri? uri)
        {
            if (url == null || url.Length == 0 || !url.StartsWith("http"))
            {
                uri = null;
                return false;
            }

            try
            {
                uri = new Uri(url);
                return true;
            }
            catch
            {
                uri = null;
                return false;
            }
        }

        /// <summary>
        /// Determines whether the given string is a valid HTTP/HTTPS URL.
        /// </summary>
        /// <param name="url">The string to evaluate.</param>
        /// <returns>True if the string is a valid URL; otherwise, false.</returns>
        public static bool IsValidUrl(this string url)
        {
            if (url == null || url.Length == 0 || !url.StartsWith("http"))
                return false;

            // This constructor throws for relative or malformed strings, and that exception
            // becomes false.
            try { _ = new Uri(url); }
            catch { return false; }

            return true;
        }
    }
}
