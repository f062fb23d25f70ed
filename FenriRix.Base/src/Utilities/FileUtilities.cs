/*
 * Checks an installer file in the app temp directory by comparing its MD5 hash with an expected
 * string.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace FenriRix.Base.Utilities
{
    public static class FileUtilities
    {
        /// <summary>
        /// Returns false for a null or empty expected hash, or for a missing file, before any
        /// hashing.
        /// </summary>
        public static bool VerifyInstaller(string fileName, string hashString)
        {
            if (string.IsNullOrEmpty(hashString))
            {
                return false;
            }
            
            // File path to be tested.
            var filePath = Path.Combine(Directories.GetAppTempDirectoryPath(), fileName);

            return File.Exists(filePath) && AreHashesMatching(filePath, hashString);
        }

        private static bool AreHashesMatching(string filePath, string expectedHash)
        {
            return ComputeFileHash(filePath) == expectedHash;
        }

        private static string ComputeFileHash(string path)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(path))
                {
                    // BitConverter.ToString yields uppercase hex pairs joined by dashes, such as
                    // 0A-FF-…; string == is case-sensitive, so the expected hash must use this
                    // exact form.
                    return BitConverter.ToString(md5.ComputeHash(stream));
                }    
            }   
        }
    }
}
