/*
 * Computes an MD5 digest of a readable stream, a UTF-8 string, or the contents of a file named by
 * a string, and returns it as uppercase hex with no separators. The runtime type of the source and
 * the SourceType flag together choose the path. A null source, an empty string, an unreadable
 * stream, a missing file or a mismatched flag leaves the digest empty, so the result is an empty
 * string. The hashing provider is cleared in a finally block whichever path runs.
 */
#region Using

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace Encryption.AsymetricKey
{
    /// <summary>
    /// MD5 Encryption (Message Digest) (Security Type: Hash Value) 
    /// </summary>
    public class MD5
    {
        /// <summary>
        /// Input Type
        /// </summary>
        public enum SourceType
        {
            Text,
            File,
            Stream
        }
        /// <summary>
        /// The default flag is Stream, so a string passed without a flag hashes nothing.
        /// </summary>
        public static string ComputeHash(object source, SourceType srcType = (SourceType.Stream))
        {
            // Starting empty lets every skipped path fall through to return an empty string.
            byte[] digest = new byte[]{};

            MD5CryptoServiceProvider obj = new MD5CryptoServiceProvider();
            try
            {
                if (source != null)
                {
                    if (source is Stream)
                    {
                        // A stream passed with Text or File is ignored and yields an empty string.
                        if (srcType == SourceType.Stream)
                        {
                            Stream stream = source as Stream;
                            if (stream != null && stream.CanRead)
                            {
                                digest = obj.ComputeHash(stream);
                            }
                        }
                    }
                    else if (source is string)
                    {
                        string src = source as string;
                        if (!string.IsNullOrEmpty(src))
                        {

                            switch (srcType)
                            {
                                case SourceType.Text:
                                    {
                                        digest = obj.ComputeHash(Encoding.UTF8.GetBytes(src));
                                        break;
                                    }
                                case SourceType.File:
                                    {
                                        // A missing path gives an empty result rather than an
                                        // exception.
                                        if (File.Exists(src))
                                        {
                                            using (Stream stream = new FileStream(src, FileMode.Open, FileAccess.Read))
                                            {
                                                if (stream != null && stream.CanRead)
                                                {
                                                    digest = obj.ComputeHash(stream);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                // Reached when a string comes with SourceType.Stream.
                                default:
                                    {
                                        digest = new byte[]{};
                                        break;
                                    }
                            }
                        }
                    }
                }

            }
            finally
            {
                obj.Clear();
            }

            // BitConverter joins bytes as "0A-FF", and removing hyphens gives "0AFF", so a 16-byte
            // digest becomes 32 characters.
            return BitConverter.ToString(digest).Replace("-", string.Empty);
        }
    }
}
