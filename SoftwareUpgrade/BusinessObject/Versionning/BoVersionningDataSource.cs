/*
 * Wraps an AppMgr replication-service instance as a versionning data source. Url, Login, Password
 * and the replication folder are read from that instance on each access. Equality compares those
 * values plus the instance's version file name. Instances are created only by CreateWebSite, which
 * returns null for a null AppMgr or an upgrade server that fails IsURLValid.
 * BoVersionningException carries an UpdateStatusCode and takes its message from
 * BoSoftwareDefinitions.getLogMessage for that code.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using SoftwareUpgrade.BusinessObject.Upgrade;
using ValneTia;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
#region Versionning data source
#region DataSource from ITBservice
/// <summary>
/// Class describing the URL of a server and it's access
/// </summary>
  public class BoVersionningDataReplicationServiceInstance : VersionningDataBase, IEquatable<BoVersionningDataReplicationServiceInstance>
  {
    /// <summary>
    /// The properties below read through this reference on each call, so later changes to the
    /// AppMgr's upgrade settings show up in the wrapper.
    /// </summary>
    private AppMgr replicationServiceInstance;
    public override string Url { get { return replicationServiceInstance.UpgradeServer; } }
    public override string Login { get { return replicationServiceInstance.UpgradeUser; } }
    public override string Password { get { return replicationServiceInstance.UpgradePassword; } }
    public override string ReplicationFolderPath { get { return  replicationServiceInstance.ReplicatedDataFolderPath; } }
    public AppMgr ReplicationServiceInstance { get { return replicationServiceInstance; } }

    private BoVersionningDataReplicationServiceInstance(AppMgr replicationInstance)
    {
      this.replicationServiceInstance = replicationInstance;
    }

    /// <summary>
    /// Gives null instead of throwing for a null instance or an invalid upgrade server URL.
    /// BoVersionningParamsMgr relies on that null to skip registering the source.
    /// </summary>
    public static IVersionningDataWebSite CreateWebSite(AppMgr replicationInstance)
    {
      BoVersionningDataReplicationServiceInstance webSite = null;

      if (replicationInstance != null)
      {
        if (IsURLValid(replicationInstance.UpgradeServer))
        {
          webSite = new BoVersionningDataReplicationServiceInstance(replicationInstance);
        }
      }
      return webSite;
    }

    #region Operator override
    /// <summary>
    /// Equal when URL, login, password and replication folder match and both wrapped AppMgr
    /// instances name the same upgrade version file.
    /// </summary>
    public bool Equals(BoVersionningDataReplicationServiceInstance other)
    {
      if (other == null)
        return false;

      if ((this.Url != other.Url) || (this.Login != other.Login) || (this.Password != other.Password))
        return false;

      if (this.ReplicationFolderPath != other.ReplicationFolderPath)
        return false;

      if (this.ReplicationServiceInstance != null && other.ReplicationServiceInstance != null)
      {
        if (this.ReplicationServiceInstance.UpgradeVersionFileName == other.ReplicationServiceInstance.UpgradeVersionFileName)
          return true;
      }
      else if (this.ReplicationServiceInstance == null && other.ReplicationServiceInstance == null)
        return true;

      return false;
    }

    /// <summary>
    /// Any object that is not this type, null included, is unequal. List.Contains in
    /// BoVersionningParamsMgr ends up here, which keeps duplicate sources out of its list.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      BoVersionningDataReplicationServiceInstance objAsReplicServiceInstance = obj as BoVersionningDataReplicationServiceInstance;
      if (objAsReplicServiceInstance == null)
        return false;
      else
        return Equals(objAsReplicServiceInstance);
    }

    public static bool operator ==(BoVersionningDataReplicationServiceInstance replicObj1, BoVersionningDataReplicationServiceInstance replicObj2)
    {
      // The casts to object keep the null test from calling this operator again. With a null side,
      // Object.Equals is true only when both sides are null.
      if (((object)replicObj1 == null) || ((object)replicObj2 == null))
        return Object.Equals(replicObj1, replicObj2);

      return replicObj1.Equals(replicObj2);
    }

    public static bool operator !=(BoVersionningDataReplicationServiceInstance replicObj1, BoVersionningDataReplicationServiceInstance replicObj2)
    {
      // Same null handling as the == operator, with the result negated.
      if (((object)replicObj1 == null) || ((object)replicObj2 == null))
        return !Object.Equals(replicObj1, replicObj2);

      return !replicObj1.Equals(replicObj2);
    }
    #endregion
  }
#endregion
#endregion

  /// <summary>
  /// Carries the UpdateStatusCode of a failure, so callers can act on the code rather than on the
  /// message text.
  /// </summary>
  internal class BoVersionningException : Exception
  {
    public UpdateStatusCode StatusCode { get; private set; }
    public BoVersionningException(UpdateStatusCode statusCode) : base(BoSoftwareDefinitions.getLogMessage(statusCode))
    {
      this.StatusCode = statusCode;
    }
    public BoVersionningException(UpdateStatusCode statusCode, Exception innerException) : base(BoSoftwareDefinitions.getLogMessage(statusCode), innerException)
    {
      this.StatusCode = statusCode;
    }
  }

}
