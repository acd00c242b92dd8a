// Stand-in for the platform manager's automation definitions: the enums and the DS1006 automation
// interfaces exactly as the DS1006 automation classes implement them.
namespace torneTec.PlatformManagement.Automation
{
    public enum PlatformType { DS1006 }

    /// <summary>How the host reaches the board: over its own bus or through a network client.</summary>
    public enum InterfaceConnectionType { Bus, Net }

    public enum ProcessorState { Functioning, InvalidApplication, ErrorNoResponse, NotUpAndRunning }

    public interface IPmDS1006BoardDetails
    {
        double ProcessorTemperature { get; }
        int PortAddress { get; }
        string ProcessorType { get; }
        ProcessorState ProcessorState { get; }
        double ProcessorFrequency { get; }
        int SerialNumber { get; }
        string BoardVersion { get; }
        double BusFrequency { get; }
    }

    public interface IPmDS1006MemoryInfo
    {
        int L2CacheSize { get; }
        int GlobalRAMSize { get; }
        int FlashEPROMSize { get; }
    }

    public interface IPmDS1006RegisterInfo
    {
        string ProcessorName { get; set; }
        string NetClient { get; set; }
        int PortAddress { get; set; }
        InterfaceConnectionType ConnectionType { get; set; }
        PlatformType Type { get; }
    }
}
