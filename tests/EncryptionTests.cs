/*
 * Tests the TripleDES helpers on text, files and streams with one fixed key, and tests the MD5
 * helper on text, file and stream sources, including files held open by another stream.
 */
using System;
using System.IO;
using System.Text;
using Encryption.AsymetricKey;
using Encryption.SymetricKey;
using Xunit;

namespace Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// Every TripleDES call here uses this key; the round trips hold only because encrypting
        /// and decrypting share it.
        /// </summary>
        private const string Key = "ABCDEFGHIJKLMNOPQRSTUVWX";

        [Fact]
        public void Text_and_file_lines_round_trip()
        {
            string cipher = TripleDES.Encrypte("version 1.2.3", Key);
            Assert.NotEqual("version 1.2.3", cipher);
            Assert.Equal("version 1.2.3", TripleDES.Decrypt(cipher, Key));

            using (var dir = new TestFolder())
            {
                string plain = dir.File("plain.txt", "first line\nsecond line\n");
                string encrypted = Path.Combine(dir.Path, "enc.txt");
                TripleDES.EncryptFile(plain, encrypted, Key, false);
                // EncryptFile encrypts each line separately, so the second output line equals the
                // second input line encrypted on its own.
                Assert.Equal(TripleDES.Encrypte("second line", Key), File.ReadAllLines(encrypted)[1]);

                var decrypted = new MemoryStream();
                TripleDES.DecryptFile(encrypted, decrypted, Key);
                // Decrypted lines come back joined by Environment.NewLine, not by the input's \n.
                // The trailing newline is trimmed before splitting.
                Assert.Equal(new[] { "first line", "second line" }, new StreamReader(decrypted).ReadToEnd().TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None));

                var stream = new MemoryStream();
                TripleDES.DecryptStream(File.OpenRead(encrypted), stream, Key);
                Assert.StartsWith("first line", new StreamReader(stream).ReadToEnd());

                // An existing output file is only replaced when overwriting is allowed.
                Assert.Throws<UnauthorizedAccessException>(() => TripleDES.EncryptFile(plain, encrypted, Key, false));
            }
        }

        [Fact]
        public void MD5_of_text_file_and_stream()
        {
            // The expected digest is upper-case hex, the form in which the helper returns it.
            const string hello = "5D41402ABC4B2A76B9719D911017C592";
            Assert.Equal(hello, MD5.ComputeHash("hello", MD5.SourceType.Text));
            using (var dir = new TestFolder())
            {
                string file = dir.File("hello.txt", "hello");
                Assert.Equal(hello, MD5.ComputeHash(file, MD5.SourceType.File));
                Assert.Equal(hello, MD5.ComputeHash(new MemoryStream(Encoding.ASCII.GetBytes("hello"))));
                // A string source asked for as a stream gives no digest.
                Assert.Equal(string.Empty, MD5.ComputeHash(file, MD5.SourceType.Stream));

                // Text is hashed as its UTF-8 file is.
                Assert.Equal(MD5.ComputeHash(dir.File("cafe.txt", "café"), MD5.SourceType.File), MD5.ComputeHash("café", MD5.SourceType.Text));
                // A file another program reads is hashed; one it holds alone is an error, not an empty hash.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.Equal(hello, MD5.ComputeHash(file, MD5.SourceType.File));
                // With FileShare.None the helper's own open fails, and the test expects that
                // IOException to reach the caller.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.Throws<IOException>(() => MD5.ComputeHash(file, MD5.SourceType.File));
            }
        }
    }
}
