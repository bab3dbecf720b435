using System;
using System.Security.Cryptography;
using System.IO;

namespace HashFunctions
{
    /// <summary>
    /// Provides Methods for md5 hash generation or verification
    /// </summary>
    public static class MD5
    {
        /// <summary>
        /// Compares a file's md5 hash with the required md5 hash.
        /// </summary>
        /// <param name="pathToFile">Full path to file</param> <param name="MD5Hash">MD5 hash (string)</param>
        /// <returns></returns>
        public static bool CompareFileToMD5Hash(string pathToFile, string MD5Hash)
        {
            // Open file for reading
            FileStream fileStream = File.OpenRead(pathToFile);

            // Create the MD5 hash generator.
            MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
            // ComputeHash reads the stream from its current position, which is the file's start,
            // to the end, so the hash covers the whole file.
            byte[] hashBytes = md5Hash.ComputeHash(fileStream);
            // Comparison below is exact and case-sensitive, so MD5Hash must be 32 lowercase hex
            // digits without dashes. For example, bytes AB 01 become "AB-01", then "ab01".
            fileStream.Close();

            // Compares the file's and given md5 hash
            return MD5Hash == BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Generates the MD5 hash for a given file.
        /// </summary>
        /// <param name="pathToFile">Full path to file</param>
        /// <returns></returns>
        public static string GenerateMD5Hash(string pathToFile)
        {
            // Open file for reading
            FileStream fileStream = File.OpenRead(pathToFile);

            // Create the MD5 hash generator.
            MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
            // The result has the same lowercase, dash-free form that CompareFileToMD5Hash expects.
            byte[] hashBytes = md5Hash.ComputeHash(fileStream);
            fileStream.Close();

            // Generates the file's md5 hash as string
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }
    }
}
