/*
 * Keeps a machine-wide version record as an encrypted XML file under CommonApplicationData. Read
 * decrypts the file, parses it, deserializes it into a temporary instance and copies three values
 * into this object; when the file is missing it writes the current values instead. Write creates
 * the folder, serializes this object and encrypts the result into the same file. Errors are
 * logged, never thrown, so callers always get an object, possibly still holding empty strings.
 */
using Encryption.SymetricKey;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using SupgdLogger = SoftwareUpgrade.BusinessObject.Logging.SupgdLogger;

namespace SoftwareUpgrade.Models
{
	[DataContract]
	[XmlSerializerFormat]
	public class ProgramAppVersions : BaseAppVersions
	{	
		[DataMember]
		public string ExtentedBusinessPatchVersion { get; set; }

		[DataMember]
		public string LastBusinessUpgradeDetectedOn { get; set; }

		public ProgramAppVersions(string CompanyName, string ProductName)
			: base(CompanyName, ProductName)
        {
			ExtentedBusinessPatchVersion = string.Empty;
			LastBusinessUpgradeDetectedOn = string.Empty;
			// For company {c} and product {p} this gives
			// {CommonApplicationData}\RootITBserviceAppFolder\{c}\{p}\SoftwareUpgrade.xml, so each
			// product has its own record.
			softUpdFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
																				 ParameterDescriptions.RootITBserviceAppFolder,
																				 companyName,
																				 productName,
																				 ParameterDescriptions.SoftwareUpgradeFile);
		}

		#region Methods

        public override void Read()
        {
            if (File.Exists(softUpdFile))
            {              
                try
                {
                    MemoryStream decryptedStream = new MemoryStream();
                    TripleDES.DecryptFile(softUpdFile, decryptedStream, ParameterDescriptions.EncryptionKey);
                    XDocument lXdoc = XDocument.Load(decryptedStream);

                    DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(ProgramAppVersions));
                    // The parsed document is turned back into text and re-encoded as UTF-8 bytes
                    // for the serializer.
                    MemoryStream dataStream = new MemoryStream(Encoding.GetEncoding(Encoding.UTF8.WebName).GetBytes(lXdoc.ToString()));
                    // The deserialized instance has no file path or names, as those are not data
                    // members. Only its values are copied into this object.
                    ProgramAppVersions userApp = (ProgramAppVersions)xmlSerializer.ReadObject(dataStream);

					ExtendedApplicationVersion = userApp.ExtendedApplicationVersion;
					ExtentedBusinessPatchVersion = userApp.ExtentedBusinessPatchVersion;
					LastBusinessUpgradeDetectedOn = userApp.LastBusinessUpgradeDetectedOn;
                }
                catch (Exception ex)
                {
                    // After a failed load, the properties keep whatever they held before, which is
                    // empty strings right after construction.
                    SupgdLogger.FileLogger.Error(string.Format("An errror occured while loading file {0} : {1}", softUpdFile, ex.Message));
                }
            }
            else
            {
                SupgdLogger.FileLogger.Error(string.Format("The file {0} does not exist: create new one.", softUpdFile));
                // Creates the file from the current values, so the next Read finds it.
                Write();
            }
        }

        public override void Write()
        {
            DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(ProgramAppVersions));
            try
            {
                string directory = Path.GetDirectoryName(softUpdFile);

                if (!Directory.Exists(directory))
                {
                    // CreateDirectory creates every missing level of the path.
                    Directory.CreateDirectory(directory);
                }

                        using (MemoryStream decryptedStream = new MemoryStream()) 
                        { 
                            xmlSerializer.WriteObject(decryptedStream, this); 
                            // The serialized XML is handed to TripleDES, which writes the
                            // encrypted file to softUpdFile.
                            TripleDES.EncryptFile(decryptedStream, softUpdFile, ParameterDescriptions.EncryptionKey, true); 
                        } 
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(string.Format("An errror occured while writing file {0} : {1}", softUpdFile, ex.Message));
            }
        }

		#endregion
	}
}
