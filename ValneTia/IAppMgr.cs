using System;
using System.Runtime.InteropServices;

namespace ValneTia
{
    /// <summary>
    /// Interface implemented by BELSAVELService
    /// </summary>
    [Guid("3e66d452-1418-4066-9f8f-f12e2dac9c0e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAppMgr
    {
        // set the application instance
        // ApplicationName - the ApplicationName (string) of the instance of the application declared in BELSAVEL Conf, to change
        [DispId(1)]
        bool ApplicationSet(String ApplicationName);

        // get the main folder on the clients
        [DispId(2)]
        String ReplicatedDataFolderPath { get; }
  
        // set the path folder on programdata and the corresponding file in web folder
        // FolderPath - the main folder on the clients, UrlFile - the remote url file
        [DispId(3)]
        bool RemoteTrackerSet(String FolderPath, String UrlFile);

        // set the server, credentials and versions file for the downloading upgrade
        [DispId(4)]
        bool SoftwareUpgradeSet(string ServerURL, string User, string Password, string VersionsFileName);

        // get the server for the downloading upgrade
        [DispId(5)]
        String UpgradeServer { get; }

        // get the user for the downloading upgrade
        [DispId(6)]
        String UpgradeUser { get; }

        // get the password for the downloading upgrade
        [DispId(7)]
        String UpgradePassword { get; }

        // get the target file with the version for the downloading upgrade
        [DispId(8)]
        String UpgradeVersionFileName { get; }
    }
}
