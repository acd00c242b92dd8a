// Stand-in for the platform manager's interface definitions: the platform, multiprocessor, clib access
// and loader interfaces, with only the members the DS1006 platform and the other stand-ins call.
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    public enum PlatformInformation { BoardState, ProcessorState, PlatformType, SystemNumber, MCInformation, ProcessorName }

    public enum BoardState { NoChance, Ok }

    public enum PlugState { NotPlugged, Plugged }

    public enum ConnectionState { Disconnected, Connected }

    /// <summary>1 for a non-incremental download, 2 for a non-incremental download plus reset.</summary>
    public enum LoadOption { Default = 0, NonIncremental = 1, NonIncrementalReset = 2 }

    [Flags]
    public enum FlashOption { Dialog = 1, FreeMemoryCheck = 2 }

    public interface IPlatformObject
    {
        string PoName { get; }
        object GetPlatformInformation(PlatformInformation poInformation);
    }

    /// <summary>Where the platform to create finds its board.</summary>
    public interface IPlatformCreationInfo
    {
        InterfaceConnectionType ConnectionType { get; }
        int PortAddress { get; }
    }

    /// <summary>What a platform is registered with; the platform becomes its parent.</summary>
    public interface IPlatformRegisterInfo : IPlatformCreationInfo
    {
        IPlatformObject Parent { get; set; }
    }

    public interface IRealTimeApplication
    {
        string Name { get; }
        string FullPath { get; }
    }

    public interface IRealTimeApplications : IEnumerable<IRealTimeApplication>
    {
        void Add(IRealTimeApplication application);
    }

    public interface IRTApplicationSupportingPlatform
    {
        IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options);
        IRealTimeApplications RTApplications { get; set; }
    }

    public interface IIOBoard
    {
        string BoardType { get; }
        string Alias { get; }
    }

    public interface IIOBoardSupportingPlatform
    {
        IEnumerable<IIOBoard> IOBoards { get; }
    }

    public interface IMCInformation
    {
        long GetCurrentCoreNumber();
        long GetNumberOfAvailableCores();
        long GetTotalNumberOfCores();
        bool InstanceIsMCDevice();
    }

    public interface IFlashSupportingPlatform
    {
        FlashOption Options { get; }
        bool ClearFlash();
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Internal
{
    public interface IObjectFactory
    {
        /// <summary>Creates the type of the assembly-qualified name with the given constructor arguments.</summary>
        T CreateFromQualifiedName<T>(string qualifiedName, bool throwOnError, object[] arguments);
    }

    public static class ObjectFactoryTypeNames
    {
        public const string DS1006Loader = "torneTec.PlatformManagement.Loader.DS1006Loader, PlatformManager.Stubs";
    }

    public interface IFlashManagementProvider
    {
        void ClearFlash(IFlashSupportingPlatform platform);
    }

    public interface IMultiprocessorMember
    {
        string ProcessorName { get; set; }
        bool IsMpMember { get; set; }
        void WriteOptionalCPUArray(IList<int> serialNumbers);
        void ClearOptionalCPUArray();
        IRealTimeApplication LoadMPApplication(string applicationFullPath, LoadOption options);
        bool ResetRtp();
        bool StartHardwareCheckLoop();
        bool WaitForHardwareCheckLoop(int timeout);
        bool WriteHWCheckKeyword();
        bool IsMemberApplicationTerminated();
        void ResetIO();
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess
{
    /// <summary>A board error reported by the clib.</summary>
    public class ClibAccessException : Exception
    {
        public ClibAccessException(int dspErrorCode, string message)
            : base(message)
        {
            DspErrorCode = dspErrorCode;
        }

        public int DspErrorCode { get; private set; }
    }

    public interface IClibPlatformInfo
    {
        InterfaceConnectionType ConnectionType { get; }
        int PortAddress { get; }
    }

    public interface IClibMcInformation
    {
        int CurrentCoreNumber { get; }
        int AvailableCoreNumber { get; }
        int TotalCoreNumber { get; }
    }

    /// <summary>An I/O board behind the processor board.</summary>
    public interface IClibSubItem
    {
        /// <summary>The board type code.</summary>
        int GetType();
        object GetProperty(string name);
        void SetProperty(string name, object value);
    }

    public interface IClibAccess
    {
        void LockBoard();
        void UnlockBoard();
        void UnlockProgram();
        string GetDspApp(out string applicationTag);
        void SetDSPApp(string applicationName, string applicationTag);
    }

    /// <summary>One open access to a processor board; disposing it closes it.</summary>
    public interface IClibPlatformAccess : IDisposable
    {
        IClibAccess ClibAccess { get; }
        IEnumerable<IClibSubItem> SubItems { get; }
        IClibMcInformation McInformation { get; }
        void ResetDSP(bool holdInReset);
        void RestartDSP(int timeout);
        void WriteHWCheckLoopKeyword();
        bool IsConfigSectionValid();
        uint GetBootState();
        int GetLoadedApplicationState();
        object GetBoardProperty(string name);
        string GetBootFirmwareVersion();
        object GetGigalinkNeighbors();
        void ClearOptionalCPUArray();
        void WriteOptionalCPUArray(IList<int> serialNumbers);
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces
{
    public interface IHardwareProperty
    {
        object Value { get; }
    }

    public interface IHardwareNode
    {
        string HardwareType { get; }
        IEnumerable<IHardwareNode> Nodes { get; }
        IHardwareProperty GetProperty(string name);
    }

    public enum PNGLoaderProcessReason { BackgroundLoading, ShowProgress }

    public class PNGLoaderEventArgs : EventArgs
    {
        public PNGLoaderEventArgs(PNGLoaderProcessReason reason, int progress, int totalSteps, string description)
        {
            Reason = reason;
            Progress = progress;
            TotalSteps = totalSteps;
            Description = description;
        }

        public PNGLoaderProcessReason Reason { get; private set; }
        public int Progress { get; private set; }
        public int TotalSteps { get; private set; }
        public string Description { get; private set; }
    }

    public interface IPNGLoader
    {
        bool InitLoader(IntPtr driverHandle, Func<IClibAccess> clibAccess);
        bool StartHardwareCheckLoop();
        bool LoadApplication(string applicationFullPath, bool toFlash);
        bool ClearFlash();
    }

    public interface IPNGLoaderProgress
    {
        event EventHandler<PNGLoaderEventArgs> Progressed;
    }

    public enum PNGDownloadResult { Error, Success }

    public enum PNGDownloadStatus { Busy, Ready }

    public class RtaLoadProgressEventArgs : EventArgs
    {
        public RtaLoadProgressEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; private set; }
        public string Application { get; set; }
        public string Message { get; set; }
        public PNGDownloadStatus Status { get; set; }
    }

    public interface IPNGDownloadManager
    {
        PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer);
    }
}
