/*
 * Shared enumerations for the installer UI: an error code for a cancel by the user, and the states
 * an installation moves through from detection to applying, failure and restart choices.
 */
using System.Security.Principal;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Windows;

namespace Bentley.Installer.AutoPlant.UX
    {
    public enum Error
        {
        UserCancelled = 1223, // ERROR_CANCELLED
        }
    public enum InstallationState
        {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        DetectedModify,
        Applying,
        Applied,
        Failed,
        Restart,
        RestartNow,
        RestartLater,
        OfficeCheckClose,
        }

    }
