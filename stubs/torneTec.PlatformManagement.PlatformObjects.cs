// Stand-in for the platform manager's platform objects library: feature manager, flash management
// provider, download steerer, automation and register-info base classes, download manager base, hardware
// nodes, I/O platforms, messages and helpers; only what the DS1006 platform and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using MessageWrapperClass = torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper;

namespace torneTec.PlatformManagement.PlatformObjects
{
    public enum PHSProcessorState { Functioning, InvalidApplication, Error, NotUpAndRunning }

    /// <summary>Serves the platform manager's features by name, creates objects by type name and holds the message wrapper.</summary>
    public class FeatureManager : IObjectFactory
    {
        private readonly Dictionary<string, object> features = new Dictionary<string, object>();

        public FeatureManager()
        {
            MessageWrapper = new MessageWrapperClass();
        }

        public MessageWrapperClass MessageWrapper { get; private set; }

        public void AddFeature(string name, object feature)
        {
            features[name] = feature;
        }

        public object GetFeature(string name)
        {
            object feature;
            features.TryGetValue(name, out feature);
            return feature;
        }

        public T CreateFromQualifiedName<T>(string qualifiedName, bool throwOnError, object[] arguments)
        {
            Type type = Type.GetType(qualifiedName, throwOnError);
            return type == null ? default(T) : (T)Activator.CreateInstance(type, arguments);
        }
    }

    public class FlashManagementProvider : IFlashManagementProvider
    {
        public void ClearFlash(IFlashSupportingPlatform platform)
        {
            platform.ClearFlash();
        }
    }

    /// <summary>The host's answers to a download's questions; "ApplicationTargetFlash" is false unless set.</summary>
    public class DownloadSteerer : ISteerer
    {
        public DownloadSteerer()
        {
            Answers = new Dictionary<string, object>();
            Answers["ApplicationTargetFlash"] = false;
        }

        public Dictionary<string, object> Answers { get; private set; }

        public object Query(string question, object[] arguments)
        {
            object answer;
            Answers.TryGetValue(question, out answer);
            return answer;
        }
    }

    public class RealTimeApplication : IRealTimeApplication
    {
        public RealTimeApplication(string fullPath)
        {
            FullPath = fullPath;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FullPath); }
        }

        public string FullPath { get; private set; }
    }

    public class RealTimeApplications : List<IRealTimeApplication>, IRealTimeApplications
    {
    }

    /// <summary>Common part of the automation objects: the platform and its processor node.</summary>
    public abstract class BaseAutomationObject
    {
        private readonly IPlatformObject platform;

        protected BaseAutomationObject(IPlatformObject platform)
        {
            this.platform = platform;
        }

        protected PhsBasePlatformNG Platform
        {
            get { return (PhsBasePlatformNG)platform; }
        }

        /// <summary>Refuses a platform that is gone or whose board cannot be reached.</summary>
        protected void ThrowIfNotAccessible()
        {
            if (platform == null || !Equals(platform.GetPlatformInformation(PlatformInformation.BoardState), (int)BoardState.Ok))
                throw new COMException("The platform is not accessible.");
        }

        protected IHardwareNode GetProcessorNode()
        {
            return Platform.HardwareTreeInternal.Root;
        }

        protected object ReadProperty(string name)
        {
            ThrowIfNotAccessible();
            IHardwareProperty property = GetProcessorNode().GetProperty(name);
            return property == null ? null : property.Value;
        }
    }

    public class BaseBoardDetails : BaseAutomationObject
    {
        public BaseBoardDetails(IPlatformObject platform)
            : base(platform)
        {
        }

        public int PortAddress
        {
            get
            {
                ThrowIfNotAccessible();
                return Platform.PortAddressInternal;
            }
        }

        public ProcessorState ProcessorState
        {
            get
            {
                ThrowIfNotAccessible();
                return Platform.ProcessorStateInternal;
            }
        }

        public string ProcessorType
        {
            get { return Convert.ToString(ReadProperty("ProcessorType"), CultureInfo.InvariantCulture); }
        }

        public double ProcessorFrequency
        {
            get { return Convert.ToDouble(ReadProperty("ProcessorFrequency"), CultureInfo.InvariantCulture); }
        }

        public int SerialNumber
        {
            get { return Convert.ToInt32(ReadProperty("SerialNumber"), CultureInfo.InvariantCulture); }
        }

        public string BoardVersion
        {
            get { return Convert.ToString(ReadProperty("BoardVersion"), CultureInfo.InvariantCulture); }
        }

        public double BusFrequency
        {
            get { return Convert.ToDouble(ReadProperty("BusFrequency"), CultureInfo.InvariantCulture); }
        }
    }

    public class BaseMemoryInfo : BaseAutomationObject
    {
        public BaseMemoryInfo(IPlatformObject platform)
            : base(platform)
        {
        }

        public int GlobalRAMSize
        {
            get { return Convert.ToInt32(ReadProperty("GlobalRAMSize"), CultureInfo.InvariantCulture); }
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Properties
{
    public static class Resources
    {
        public const string PropertyNotAvailable = "The property is not available once the platform is registered.";
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.RegisterInfo
{
    /// <summary>What a platform is registered with; the platform becomes its parent when it registers.</summary>
    public abstract class RegisterInfoBase : IPlatformRegisterInfo
    {
        public IPlatformObject Parent { get; set; }
        public string ProcessorName { get; set; }
        public int PortAddress { get; set; }
        public virtual InterfaceConnectionType ConnectionType { get; set; }
        public virtual string NetClient { get; set; }
        public abstract PlatformType Type { get; }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.DownloadManager
{
    /// <summary>Base of the platforms' download managers.</summary>
    public abstract class PhsDownloadManager : IPNGDownloadManager
    {
        private readonly PhsBasePlatformNG platform;

        protected PhsDownloadManager(IPNGLoader source, IPlatformObject platform, MessageWrapperClass msgWrapper,
            EventHandler<RtaLoadProgressEventArgs> progressEventHandler, IClibPlatformAccess platformAccess, IntPtr driverHandle)
        {
            Loader = source;
            OwnerPlatform = platform;
            MessageWrapper = msgWrapper;
            PlatformAccess = platformAccess;
            this.platform = (PhsBasePlatformNG)platform;
            DownloadProgressed += progressEventHandler;
        }

        public abstract event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;

        public abstract bool StopRtp(IClibPlatformAccess platformAccess, IntPtr driverHandle);

        public abstract PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer);

        protected IPNGLoader Loader { get; private set; }
        protected IPlatformObject OwnerPlatform { get; private set; }
        protected MessageWrapperClass MessageWrapper { get; private set; }
        protected IClibPlatformAccess PlatformAccess { get; private set; }

        protected int BoardIndex
        {
            get { return platform.BoardIndexInternal; }
        }

        protected InterfaceConnectionType ConnectionType
        {
            get { return platform.ConnectionTypeInternal; }
        }

        protected IObjectFactory ObjectFactory
        {
            get { return platform.FeatureManager; }
        }

        protected bool IsRunning(IClibPlatformAccess platformAccess)
        {
            return platformAccess.GetLoadedApplicationState() == SimulatedBoard.ApplicationRunning;
        }

        /// <summary>
        /// Asks the steerer for the "LoadBehavior": an answer of PNGDownloadResult ends the load with that
        /// result (false); no answer lets the load go on (true).
        /// </summary>
        protected bool GetLoadBehaviorFromSteerer(string application, ISteerer steerer, ClibAccessHelper clibHelper, out PNGDownloadResult result)
        {
            object answer = steerer.Query("LoadBehavior", new object[] { application });
            result = answer is PNGDownloadResult ? (PNGDownloadResult)answer : PNGDownloadResult.Error;
            return !(answer is PNGDownloadResult);
        }

        /// <summary>Records the application on the board, tagged with the file's time.</summary>
        protected void SetDSPApp(string application, IClibPlatformAccess platformAccess)
        {
            platformAccess.ClibAccess.SetDSPApp(Path.GetFileNameWithoutExtension(application),
                File.GetLastWriteTimeUtc(application).ToString("o", CultureInfo.InvariantCulture));
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.HardwareNodes
{
    public class HardwareProperty : IHardwareProperty
    {
        public HardwareProperty(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>A hardware node whose data come from a source, such as a clib access.</summary>
    public class AdvancedHardwareNode<T> : IHardwareNode
    {
        private readonly Dictionary<string, HardwareProperty> properties = new Dictionary<string, HardwareProperty>();

        public AdvancedHardwareNode(string hardwareType, IEnumerable<string> propertyNames, IEnumerable<IHardwareNode> nodes)
        {
            HardwareType = hardwareType;
            Nodes = nodes.ToList();
            foreach (string name in propertyNames)
                properties[name] = new HardwareProperty(null);
        }

        public string HardwareType { get; private set; }
        public IEnumerable<IHardwareNode> Nodes { get; private set; }
        public T Source { get; set; }

        public IEnumerable<string> PropertyNames
        {
            get { return properties.Keys; }
        }

        public IHardwareProperty GetProperty(string name)
        {
            HardwareProperty property;
            properties.TryGetValue(name, out property);
            return property;
        }

        public void SetProperty(string name, object value)
        {
            properties[name] = new HardwareProperty(value);
        }
    }

    public class HardwareTree
    {
        public HardwareTree(IHardwareNode root)
        {
            Root = root;
        }

        public IHardwareNode Root { get; private set; }

        public IEnumerable<IHardwareNode> FindNodes(Func<IHardwareNode, bool> match)
        {
            return Descendants(new[] { Root }).Where(match);
        }

        /// <summary>The nodes and all nodes below them, each before its children.</summary>
        public static IEnumerable<IHardwareNode> Descendants(IEnumerable<IHardwareNode> nodes)
        {
            return nodes.SelectMany(node => new[] { node }.Concat(Descendants(node.Nodes)));
        }
    }

    /// <summary>
    /// Builds the hardware tree from a platform's node description: nested Node elements with a
    /// HardwareType attribute and the Property elements (Name attribute) shown on them.
    /// </summary>
    public class PlatformNodesBuilder
    {
        private readonly XmlDocument xmlParser;
        private readonly string nodesXml;

        public PlatformNodesBuilder(PhsBasePlatformNG platform, FeatureManager featureManager, XmlDocument xmlParser, string nodesXml)
        {
            this.xmlParser = xmlParser;
            this.nodesXml = nodesXml;
        }

        public HardwareTree Build()
        {
            xmlParser.LoadXml(nodesXml);
            return new HardwareTree(BuildNode(xmlParser.DocumentElement));
        }

        private static IHardwareNode BuildNode(XmlElement element)
        {
            return new AdvancedHardwareNode<IClibPlatformAccess>(element.GetAttribute("HardwareType"),
                element.SelectNodes("Property").Cast<XmlElement>().Select(property => property.GetAttribute("Name")),
                element.SelectNodes("Node").Cast<XmlElement>().Select(BuildNode));
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.IOPlatforms
{
    /// <summary>An I/O board linked to the platform.</summary>
    public class IOPlatform : IIOBoard
    {
        public IOPlatform(IClibSubItem subItem)
        {
            SubItem = subItem;
        }

        public IClibSubItem SubItem { get; private set; }

        public string BoardType
        {
            get { return SubItem.GetProperty("BoardType") as string; }
        }

        public string Alias { get; internal set; }
    }

    /// <summary>Gives the platform's DS230x I/O boards the alias names the board keeps for them.</summary>
    public sealed class DS230xDetection : IDisposable
    {
        public DS230xDetection(MessageWrapperClass messageWrapper, FeatureManager featureManager, object owner)
        {
        }

        public void DetectDs230xBoards(IIOBoardSupportingPlatform platform)
        {
            foreach (IOPlatform board in platform.IOBoards.OfType<IOPlatform>())
            {
                if (board.BoardType != null && board.BoardType.StartsWith("DS230", StringComparison.OrdinalIgnoreCase))
                    board.Alias = board.SubItem.GetProperty("Alias") as string;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Messages
{
    public class ClibError : BaseMessage
    {
        public ClibError(int dspErrorCode)
            : base(Severity.Error)
        {
            ModuleName = "PlatformObjects";
            MainModuleNumber = 6;
            MessageCode = 1;
            DialogFormat = DialogFormat.CloseOnly;
            AddParameter(dspErrorCode);
        }
    }

    public class InfoResetting : BaseMessage
    {
        public InfoResetting(string platformName)
            : base(Severity.Warning)
        {
            ModuleName = "PlatformObjects";
            MainModuleNumber = 6;
            MessageCode = 2;
            DialogFormat = DialogFormat.CloseOnly;
            AddParameter(platformName);
        }
    }

    public class PlatformMessageException : Exception
    {
        public PlatformMessageException(BaseMessage message)
            : base(message.Text)
        {
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Utils
{
    /// <summary>Opens a clib access of its own to the board and closes it when disposed.</summary>
    public sealed class ClibAccessHelper : IDisposable
    {
        private readonly ClibAccessManagement management = new ClibAccessManagement();

        /// <summary>The simulated clib needs nothing from the object factory.</summary>
        public ClibAccessHelper(int boardIndex, InterfaceConnectionType connectionType, IObjectFactory factory)
        {
            PlatformAccess = management.CreatePlatformAccess(new ClibPlatformInfo(connectionType, boardIndex), true);
        }

        public IClibPlatformAccess PlatformAccess { get; private set; }

        public IntPtr DriverHandle
        {
            get { return management.DriverHandle; }
        }

        public void Dispose()
        {
            if (PlatformAccess != null)
                PlatformAccess.Dispose();
            PlatformAccess = null;
        }
    }

    /// <summary>Tells its action true while it is alive and false once it is disposed.</summary>
    public sealed class ProgressHelper : IDisposable
    {
        private readonly Action<bool> setRunning;

        public ProgressHelper(Action<bool> setRunning)
        {
            this.setRunning = setRunning;
            setRunning(true);
        }

        public void Dispose()
        {
            setRunning(false);
        }
    }
}
