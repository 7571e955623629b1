/*
 * Base for the version records that each subclass stores in its own file. The company and product
 * names set here build that file path. Read and Write do nothing here.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SoftwareUpgrade.Models
{
  [DataContract]
  [XmlSerializerFormat]
  public class BaseAppVersions
  {
		/// <summary>
		/// Full path of the stored file; every subclass constructor sets it.
		/// </summary>
		protected string softUpdFile;
		protected string companyName;
		protected string productName;

		[DataMember]
		public string ExtendedApplicationVersion { get; set; }

		public BaseAppVersions(string CompanyName, string ProductName)
    {
			companyName = CompanyName;
			productName = ProductName;

			ExtendedApplicationVersion = string.Empty;
    }

		public virtual void Read()
		{ }

		public virtual void Write()
		{ }

	}
}
