/*
 * Immutable pair of a file name and an MD5 checksum string, both set by the constructor and
 * exposed read-only; the class stores them but neither computes nor checks the checksum.
 */
using System.Collections.Concurrent;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace ValneTia
{
    public class SignedFile
    {
        private string name;
        private string checksumMD5;

        public string Name 
        {
            get
            {
                return name;
            }
        }

        public string ChecksumMD5
        {
            get
            {
                return checksumMD5;
            }
        }

        public SignedFile(string fileName, string checksum)
        {
            name = fileName;
            checksumMD5 = checksum;            
        }
    }
}
