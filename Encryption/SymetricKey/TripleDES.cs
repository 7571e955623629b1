#region Using 

using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

#endregion

namespace Encryption.SymetricKey
{
    /// <summary>
    /// 3DES is the more secure form of DES, using 168 bit key length. 
    /// Additionally the same string is applied 3-times equaling encryption 3 times. 
    /// The TripleDESCryptoServiceProvider class is an object wrapper around the Data Encryption Standard algorithm and the use of the Triple DES implementation. 
    /// It is a symmetric encryption algorithm which means that both the sender and the destination must know both the algorithm being used for encryption/decryption and the secret key.
    /// </summary>
    public class TripleDES
    {
        /// <summary>
        /// Encrypte specified input using TripleDES algorithm
        /// </summary>
        /// <param name="input">Input that must be encrypted</param>
        /// <param name="key">Key value that will be used. Requires 24 bytes length</param>
        /// <returns>Returns encrypted input</returns>
        public static string Encrypte(string input, string key)
        {
            // Null and empty input return an empty string without encryption. Empty lines in a
            // file stay empty, and Decrypt maps them back to empty.
            if (!string.IsNullOrEmpty(input))
            {
                byte[] rawinput = UTF8Encoding.UTF8.GetBytes(input);
                // The key is the UTF-8 bytes of the string, so its length is counted in bytes, not
                // characters. TripleDES accepts only 16 or 24 byte keys. A key of 24 ASCII
                // characters gives 24 bytes, but a non-ASCII character adds two or more bytes and
                // makes Key throw.
                TripleDESCryptoServiceProvider dsp = new TripleDESCryptoServiceProvider()
                {
                    Key = UTF8Encoding.UTF8.GetBytes(key),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                ICryptoTransform ict = dsp.CreateEncryptor();

                // PKCS7 always adds padding, so the output is the next multiple of 8 above the
                // input length. For example, 5 bytes become 8 bytes (12 Base64 characters), and 8
                // bytes become 16 bytes (24 characters).
                byte[] rawoutput = ict.TransformFinalBlock(rawinput, 0, rawinput.Length);
                dsp.Clear();
                // Base64 has no line breaks, so each encrypted line stays one line in the
                // line-based file format.
                return Convert.ToBase64String(rawoutput, 0, rawoutput.Length);
            }
            return string.Empty;
        }

        /// <summary>
        /// Decrypted specified input using TripleDES algorithm
        /// </summary>
        /// <param name="input">Input that must be decrypted</param>
        /// <param name="key">Key value that will be used. Requires 24 bytes length</param>
        /// <returns>Returns decrypted input</returns>
        public static string Decrypt(string input, string key)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Input that is not Base64 throws FormatException. A wrong key usually fails the
                // padding check in TransformFinalBlock.
                byte[] rawinput = Convert.FromBase64String(input);
                TripleDESCryptoServiceProvider dsp = new TripleDESCryptoServiceProvider()
                {
                    Key = UTF8Encoding.UTF8.GetBytes(key),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform ict = dsp.CreateDecryptor();

                byte[] rawoutput = ict.TransformFinalBlock(rawinput, 0, rawinput.Length);
                dsp.Clear();
                return UTF8Encoding.UTF8.GetString(rawoutput);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads all stream lines and returns as List<string> object
        /// </summary>
        /// <param name="stream">Stream object from that must be read data</param>
        /// <returns>Returns List<string> generic object</returns>
        private static List<string> ReadStreamLines(Stream stream)
        {
            // Reading always starts at the beginning, whatever the caller's position, so the
            // stream must be seekable.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);            
            List<string> lines = new List<string>();            
            string line;
            do
            {
                // ReadLine strips \n, \r or \r\n. The writer adds Environment.NewLine back, so
                // line endings may change and the last line always ends with a newline.
                line = sr.ReadLine();
                if (line != null)
                    lines.Add(line);
            } while (line != null);
            

            return lines;
        }

        /// <summary>
        /// Reads all file lines and returns as List<string> object
        /// </summary>
        /// <param name="inputFile">File full path</param>
        /// <returns>Returns List<string> generic object</returns>
        private static List<string> ReadFileLines(string inputFile)
        {
            FileStream fs = File.OpenRead(inputFile);
            List<string> lines = ReadStreamLines(fs);
            fs.Close();
            return lines;
        }

        /// <summary>
        /// Writes Lines into stream
        /// </summary>
        /// <param name="lines">Lines objects</param>
        /// <param name="stream">Output stream</param>
        private static void WriteStreamLines(List<string> lines, Stream stream)
        {
            // The writer uses UTF-8 without a byte order mark and starts at the stream's current
            // position. It does not truncate what is already there.
            StreamWriter sw = new StreamWriter(stream);
            foreach (string line in lines)
            {
                sw.WriteLine(line);
            }
            // Flush is needed because the writer is never disposed. Without it, buffered text
            // would not reach the stream.
            sw.Flush();
            // Rewinding lets the caller read the result straight away. It needs a seekable output
            // stream.
            stream.Position = 0;
        }

        /// <summary>
        /// Writes lines into file
        /// </summary>
        /// <param name="lines">Lines</param>
        /// <param name="outputFile">Output file</param>
        private static void WriteFileLines(List<string> lines, string outputFile)
        {
            FileStream fs = File.Open(outputFile, FileMode.Create);
            WriteStreamLines(lines, fs);
            fs.Close();
        }

        /// <summary>
        /// Encrypts each line and returns List<string> with encrypted lines
        /// </summary>
        /// <param name="lines">Input Lines</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        /// <returns>Returns List<string> with encrypted lines</returns>
        private static List<string> EncryptLines(List<string> lines, string EncryptionKey)
        {
            List<string> outputLines = new List<string>();
            foreach (string line in lines)
            {
                // Each line is encrypted on its own with the same key and no IV, so identical
                // lines give identical output and can be decrypted one at a time.
                outputLines.Add(Encrypte(line, EncryptionKey));
            }
            return outputLines;
        }

        /// <summary>
        /// Decypts each line and returns List<string> with decrypted lines
        /// </summary>
        /// <param name="lines">Input Lines</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        /// <returns>Returns List<string> with encrypted lines</returns>
        private static List<string> DecryptLines(List<string> lines, string EncryptionKey)
        {
            List<string> outputLines = new List<string>();
            foreach (string line in lines)
            {
                outputLines.Add(Decrypt(line, EncryptionKey));
            }
            return outputLines;
        }

        /// <summary>
        /// Performs encryption on file by lines.
        /// </summary>
        /// <param name="inputFile">Input File, Requires</param>
        /// <param name="outputFile">Output File, Requires</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        /// <param name="overwriteOutputFile">True if overwrite ouput file is permitted.</param>
        public static void EncryptFile(string inputFile, string outputFile, string EncryptionKey, bool overwriteOutputFile)
        {
            if (string.IsNullOrEmpty(inputFile))
            {
                // ArgumentNullException is thrown for an empty string as well as for null.
                throw new ArgumentNullException("inputFile");
            }
            if (!File.Exists(inputFile))
            {
                // A null message gives the default text, and the path is carried in FileName.
                throw new FileNotFoundException(null, inputFile);
            }
            if (string.IsNullOrEmpty(EncryptionKey))
            {
                throw new ArgumentNullException("EncryptionKey");
            }
            if (string.IsNullOrEmpty(outputFile))
            {
                throw new ArgumentNullException("outputFile");
            }
            // Writing over the input is allowed without the overwrite flag. ReadFileLines has read
            // the whole file and closed it before File.Open with FileMode.Create truncates it. The
            // paths are compared as plain strings, so two spellings of the same path still count
            // as different files.
            if (File.Exists(outputFile) && !overwriteOutputFile && inputFile != outputFile)
            {
                throw new UnauthorizedAccessException(outputFile);
            }

            // The three calls run inside out, so the whole input is read and encrypted before the
            // output file is opened. A bad key therefore throws before the output is created or
            // truncated.
            WriteFileLines(EncryptLines(ReadFileLines(inputFile), EncryptionKey), outputFile);
        }

        /// <summary>
        /// Performs encryption on stream by lines.
        /// </summary>
        /// <param name="inputStream">Input Stream, Requires</param>
        /// <param name="outputFile">Output File, Requires</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        /// <param name="overwriteOutputFile">True if overwrite ouput file is permitted.</param>
        public static void EncryptFile(Stream inputStream, string outputFile, string EncryptionKey, bool overwriteOutputFile)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }
            if (string.IsNullOrEmpty(EncryptionKey))
            {
                throw new ArgumentNullException("EncryptionKey");
            }
            if (string.IsNullOrEmpty(outputFile))
            {
                throw new ArgumentNullException("outputFile");
            }
            // This overload has no path to compare with, so an existing output file always needs
            // overwriteOutputFile.
            if (File.Exists(outputFile) && !overwriteOutputFile)
            {
                throw new UnauthorizedAccessException(outputFile);
            }

            WriteFileLines(EncryptLines(ReadStreamLines(inputStream), EncryptionKey), outputFile);
        }

        /// <summary>
        /// Performs decryption on file by lines
        /// </summary>
        /// <param name="inputFile">Input File, Requires</param>
        /// <param name="outputStream">Output File, Requires</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        public static void DecryptFile(string inputFile, Stream outputStream, string EncryptionKey)
        {
            if (string.IsNullOrEmpty(inputFile))
            {
                throw new ArgumentNullException("inputFile");
            }
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException(null, inputFile);
            }
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            if (string.IsNullOrEmpty(EncryptionKey))
            {
                throw new ArgumentNullException("EncryptionKey");
            }
            WriteStreamLines(DecryptLines(ReadFileLines(inputFile), EncryptionKey), outputStream);
        }

        /// <summary>
        /// Performs decryption on file by lines
        /// </summary>
        /// <param name="inputFile">Input File, Requires</param>
        /// <param name="outputFile">Output File, Requires</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        /// <param name="overwriteOutputFile">True if overwrite ouput file is permitted.</param>
        public static void DecryptFile(string inputFile, string outputFile, string EncryptionKey, bool overwriteOutputFile)
        {
            if (string.IsNullOrEmpty(inputFile))
            {
                throw new ArgumentNullException("inputFile");
            }
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException(null, inputFile);
            }
            if (string.IsNullOrEmpty(EncryptionKey))
            {
                throw new ArgumentNullException("EncryptionKey");
            }
            if (string.IsNullOrEmpty(outputFile))
            {
                throw new ArgumentNullException("outputFile");
            }
            // Same rule as in EncryptFile: decrypting a file onto itself is allowed because it is
            // read completely before it is rewritten.
            if (File.Exists(outputFile) && !overwriteOutputFile && inputFile != outputFile)
            {
                throw new UnauthorizedAccessException(outputFile);
            }
            WriteFileLines(DecryptLines(ReadFileLines(inputFile), EncryptionKey), outputFile);
        }

        /// <summary>
        /// Permforms decryption on stream by lines
        /// </summary>
        /// <param name="inputStream">Input Stream, Requires</param>
        /// <param name="outputStream">Output Stream, Requires</param>
        /// <param name="EncryptionKey">Encryption Key</param>
        public static void DecryptStream(Stream inputStream, Stream outputStream, string EncryptionKey)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }
            if (string.IsNullOrEmpty(EncryptionKey))
            {
                throw new ArgumentNullException("EncryptionKey");
            }
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            WriteStreamLines(DecryptLines(ReadStreamLines(inputStream), EncryptionKey), outputStream);
        }
    }
}
