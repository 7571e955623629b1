/*
 * Reads and writes a registration record of company, product, user and date through static methods
 * on a caller-supplied path. The file is encrypted XML, using the same key and serializer round
 * trip as the version records. Read always returns an object: defaults when the file is missing or
 * cannot be loaded, with the missing case also writing that empty record to disk.
 */
using Encryption.SymetricKey;
using SoftwareUpgrade.BusinessObject.Logging;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SoftwareUpgrade.Models
{
    [DataContract]
    [XmlSerializerFormat]
    public class RegisteredApp
    {
        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string RegistrationDate { get; set; }

        /// <summary>
        /// Every string starts empty, so a failed Read returns empty values rather than nulls.
        /// </summary>
        public RegisteredApp()
        {
            CompanyName = string.Empty;
            ProductName = string.Empty;
            UserName = string.Empty;
            RegistrationDate = string.Empty;
        }

        #region Methods

        public static RegisteredApp Read(string filePath)
        {
            // Returned unchanged when decryption or deserialization fails.
            RegisteredApp registeredApp = new RegisteredApp();            
            
            if (File.Exists(filePath))
            {
                try
                {
                    MemoryStream decryptedStream = new MemoryStream();
                    TripleDES.DecryptFile(filePath, decryptedStream, ParameterDescriptions.EncryptionKey);
                    XDocument lXdoc = XDocument.Load(decryptedStream);

                    DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(RegisteredApp));
                    MemoryStream dataStream = new MemoryStream(Encoding.GetEncoding(Encoding.UTF8.WebName).GetBytes(lXdoc.ToString()));
                    // DataContractSerializer does not run the constructor, so a member absent from
                    // the file comes back null, not empty.
                    registeredApp = (RegisteredApp)xmlSerializer.ReadObject(dataStream);
                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Error(string.Format("An errror occured while loading file {0} : {1}", filePath, ex.Message));
                }
            }
            else
            {
                SupgdLogger.FileLogger.Error(string.Format("The file {0} does not exist: create new one.", filePath));
                
                // Writes the empty default record, so the file exists for later reads.
                Write(registeredApp, filePath);
            }

            return registeredApp;
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller cannot tell whether the file was written.
        /// </summary>
        public static void Write(RegisteredApp registeredApp, string filePath)
        {
            DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(RegisteredApp));
            try
            {
                string directory = Path.GetDirectoryName(filePath);

                // Creates the whole folder chain before encrypting into the target file.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                        using (MemoryStream decryptedStream = new MemoryStream()) 
                        { 
                            xmlSerializer.WriteObject(decryptedStream, registeredApp); 
                            TripleDES.EncryptFile(decryptedStream, filePath, ParameterDescriptions.EncryptionKey, true); 
                        }
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(string.Format("An errror occured while writing file {0} : {1}", filePath, ex.Message));
            }
        }

        #endregion
    }
}
