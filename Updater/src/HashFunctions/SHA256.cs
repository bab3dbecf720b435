using System;
using System.Security.Cryptography;
using System.IO;

namespace HashFunctions
{
    /// <summary>
    /// Provides Methods for sha256 hash generation or verification
    /// 
    /// </summary>
    public static class SHA256
    {
        /// <summary>
        /// Compares a file's sha256 hash with the required sha256 hash.
        /// </summary>
        /// <param name="pathToFile">Full path to file</param>
        /// <param name="inputHash">SHA256 hash (string)</param>
        /// <returns></returns>
        public static bool CompareFileToSHA256Hash(string pathToFile, string inputHash)
        {
            // A missing or unreadable file throws here, and nothing in this method catches it.
            FileStream fileStream = File.OpenRead(pathToFile);
            System.Security.Cryptography.SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] hashBytes = sha256.ComputeHash(fileStream);
            fileStream.Close();

            // Exact, case-sensitive match, so inputHash must be 64 lowercase hex digits with no
            // dashes. An uppercase or null value gives false.
            return inputHash == BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Generates the SHA256 hash for a given file.
        /// </summary>
        /// <param name="pathToFile">Full path to file</param>
        /// <returns></returns>
        public static string GenerateSHA256Hash(string pathToFile)
        {
            // Open file for reading
            FileStream fileStream = File.OpenRead(pathToFile);

            // Create the SHA256 hash generator.
            System.Security.Cryptography.SHA256 sha256 = new SHA256CryptoServiceProvider();
            // Yields 32 bytes, which are formatted below as 64 lowercase hex characters.
            byte[] hashBytes = sha256.ComputeHash(fileStream);
            fileStream.Close();

            // Generates the file's sha256 hash as string
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }
    }
}
