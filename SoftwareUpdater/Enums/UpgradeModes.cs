/*
 * Enumerates the two upgrade modes: Files and Version.
 */
using System;

namespace SoftwareUpdater.Enums
{
    internal enum UpgradeModes
    {
        Files,
        Version
    }
}
