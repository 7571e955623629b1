/*
 * Keeps a per-user version record in the current user's roaming ApplicationData folder. Its
 * LastFileUpgradeDetectedOn value feeds the expiry countdown in the patch dialog. Read decrypts
 * and deserializes the file and copies three values into this object; when the file is missing it
 * writes the current values instead. Write serializes this object and encrypts it into the same
 * path. Errors are logged, never thrown. The path differs from the machine-wide record only in its
 * base folder, so the two files never collide.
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
	public class UserAppVersions : BaseAppVersions
	{	
		[DataMember]
		public string LastUpdateDetectedOn { get; set; }

		[DataMember]
		public string LastFileUpgradeDetectedOn { get; set; }

		public UserAppVersions(string CompanyName, string ProductName)
			: base(CompanyName, ProductName)
        {	
			// Both dates start empty and are stored as strings, not parsed here.
			LastUpdateDetectedOn	   = string.Empty;
			LastFileUpgradeDetectedOn = string.Empty;

			// For company {c} and product {p} this gives
			// {ApplicationData}\RootITBserviceAppFolder\{c}\{p}\SoftwareUpgrade.xml.
			softUpdFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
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

                    DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(UserAppVersions));
                    // The parsed document is re-encoded as UTF-8 bytes so the serializer reads it
                    // from a fresh stream.
                    MemoryStream dataStream = new MemoryStream(Encoding.GetEncoding(Encoding.UTF8.WebName).GetBytes(lXdoc.ToString()));
                    // The deserializer builds a separate instance without running the constructor,
                    // so its path is unset; only the stored values are copied back.
                    UserAppVersions userApp = (UserAppVersions)xmlSerializer.ReadObject(dataStream);

                    ExtendedApplicationVersion = userApp.ExtendedApplicationVersion;
					LastUpdateDetectedOn = userApp.LastUpdateDetectedOn;
					LastFileUpgradeDetectedOn = userApp.LastFileUpgradeDetectedOn;
				}
                catch (Exception ex)
                {
                    // After a failed load, all three values keep their previous contents, empty
                    // right after construction.
                    SupgdLogger.FileLogger.Error(string.Format("An errror occured while loading file {0} : {1}", softUpdFile, ex.Message));
                }
            }
            else
            {
                SupgdLogger.FileLogger.Error(string.Format("The file {0} does not exist: create new one.", softUpdFile));
                // Writing on a missing file stores empty dates and version, so the countdown reads
                // an empty LastFileUpgradeDetectedOn the first time.
                Write();
            }
        }

        public override void Write()
        {
            DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(UserAppVersions));
            try
            {
                string directory = Path.GetDirectoryName(softUpdFile);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                        using (MemoryStream decryptedStream = new MemoryStream()) 
                        { 
                            xmlSerializer.WriteObject(decryptedStream, this); 
                            // The serialized XML is encrypted with the shared key into
                            // softUpdFile, replacing the per-user record.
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
