/*
 * Manages a drive's connection, program download, monitoring, idle mode and parameter writes.
 * Initialize takes the drive model and status registers; SaveCompilationData stores a compilation
 * result with its related parameters, and Download takes a DownloadOption and returns a
 * DownloadResult. Progress and state changes reach callers through the events, such as
 * DownloadProgressChanged, DownloadDescriptionChanged with its DownloadStage values, and
 * IsConnectedChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using FenriRix.Base.Data;
using FenriRix.Base.Serialize;
using FenriRix.Enums;
using FenriRix.UIHelperClasses;

namespace FenriRix.Base
{
    [InheritedExport]
    public interface IDriveStateEngine
    {
        void Initialize(DriveModel driveModel, Dictionary<string, IParameter> statusRegisters);
        /// <summary>
        /// completeReset defaults to true when a caller passes nothing.
        /// </summary>
        void Deinitialize(bool completeReset = true);
        void SetDriveStateOffline();
        int GetSoftwareId();
        void SetSoftwareId(int softwareId);
        void SetUserId(uint userId);
        string ReadUserIdAndCustNo();
        void SetScanTime(ushort scanTime);
        /// <summary>
        /// Returns a ConnectResult, whose aliases share values, so ConnectResult.Success and
        /// VerifyConnectionSucceded compare equal.
        /// </summary>
        ConnectResult Connect(ConnectionInitializationProperties connectionProperties, List<string> allUsers);
        bool Disconnect();
        void SaveCompilationData(CompilationResult compilationResult, IEnumerable<IParameter> relatedParameters);
        /// <summary>
        /// The three ParameterWrite overloads name the target by IParameter, by name or by register
        /// number; all return a WriteParameterResult.
        /// </summary>
        WriteParameterResult ParameterWrite(IParameter parameter, ushort value);
        WriteParameterResult ParameterWrite(string parameterName, ushort value);
        WriteParameterResult ParameterWrite(int registerNumber, ushort value);
        bool EraseDriveProgram();
        /// <summary>
        /// Both trailing arguments are optional: allUsers defaults to null and userTriggered to
        /// false.
        /// </summary>
        bool SetMonitoringMode(bool downloadComplete, List<string> allUsers = null, bool userTriggered = false);
        bool SetIdleMode();
        bool EnableDwez();
        /// <summary>
        /// DownloadOption's aliases let flags combine: Program | RelatedParameters is 1 | 2 = 3,
        /// the value of DownloadAndMonitor.
        /// </summary>
        DownloadResult Download(DownloadOption option, bool overwrite);
        void AbortDownload();
        double GetCpuLoad();
        /// <summary>
        /// Connection counts come back as decimal, not int.
        /// </summary>
        decimal GetNoOfConnectionParameters();
        decimal GetMaxSupportedConnections();
        bool CheckParameterSyncStatus(IParameter parameter);
        void SyncParameterValue(IParameter parameter);
        void Notify(NotificationPopupType type);
        void Notify(NotificationPopupEventArgs args);
        bool SetRelatedParameterValue(string name, int value);
        bool CheckProductSupport();
        bool SuppressNotifications { get; }
        ConnectResult VerifyConnection(List<string> allUsers, bool connectWithoutProject);
        void UpdateDriveStateModel(DriveModel driveModel);
        DriveModel GetDriveModel();
        int GetDrivePlatform();
        event EventHandler<bool> IsConnectedChanged;
        event EventHandler<NotificationPopupType> NotificationPopupEvent;
        event EventHandler<NotificationPopupEventArgs> CustomNotificationPopupEvent;
        event EventHandler<bool> MonitoringModeEnabledChanged;
        event EventHandler<double> CpuLoadUpdated;
        event EventHandler<double> DownloadProgressChanged;
        /// <summary>
        /// A stage value may print under any of its alias names, since DownloadStage aliases share
        /// numbers.
        /// </summary>
        event EventHandler<DownloadStage> DownloadDescriptionChanged;
        event EventHandler ConnectionLostEvent;
        event EventHandler ConnectionOpenFailedEvent;
        event EventHandler DifferentProgramDetectedEvent;
        event EventHandler DifferentProgramDetectedForMonitoringEvent;
        event EventHandler DifferentRelatedParametersDetectedEvent;
        event EventHandler DwezIsDisabledEvent;
        int RetrieveDwezPlatformFromDrive();
        bool UploadRelatedParameters();
        void SetRelatedParameters(IEnumerable<ParameterInfo> relatedParameters);
        bool IsDriveRunning();
        bool ConnectWhileDriveRunning();
        bool ResetSpecialParameters();
        int GetDefaultScantime();
        DownloadParameters ExportDownloadParameters();
        void ImportDownloadParameters(DownloadParameters downloadParameters);
        DownloadParameters GetLoadedDownloadParameters();
        ProjectSpecialParameters GetProjectSpecialParameters();
        string GetLastCompileTimeString();
    }
}
