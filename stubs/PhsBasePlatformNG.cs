// Stand-in for the platform manager's platform base class: builds the hardware tree, opens the clib
// access to the board, keeps plug, connection and processor state, creates the download manager and
// passes its progress on, and offers the entry points the platform manager itself uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.IOPlatforms;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using MessageWrapperClass = torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper;

namespace torneTec.PlatformManagement.PlatformObjects
{
    public abstract class PhsBasePlatformNG : IPlatformObject, IRTApplicationSupportingPlatform, IDisposable
    {
        protected readonly ClibAccessManagement clibAccessMgmt = new ClibAccessManagement();
        protected readonly List<IOPlatform> ioPlatforms = new List<IOPlatform>();

        /// <summary>The access on the hardware tree's nodes, null while the board is not connected.</summary>
        private IClibPlatformAccess nodeAccess;

        protected PhsBasePlatformNG(IPlatformCreationInfo creationInfos, string platformName)
        {
            PlatformNameInternal = platformName;
            if (creationInfos != null)
            {
                ConnectionTypeInternal = creationInfos.ConnectionType;
                PortAddressInternal = creationInfos.PortAddress;
            }
        }

        #region State
        protected string PlatformNameInternal { get; private set; }
        protected internal InterfaceConnectionType ConnectionTypeInternal { get; private set; }
        protected internal int PortAddressInternal { get; private set; }

        /// <summary>The simulated clib numbers the boards by their port addresses.</summary>
        protected internal int BoardIndexInternal
        {
            get { return PortAddressInternal; }
        }

        protected PlugState PlugStateInternal { get; private set; }
        protected ConnectionState HardwareConnectionStateInternal { get; private set; }
        protected internal ProcessorState ProcessorStateInternal { get; private set; }
        protected internal FeatureManager FeatureManager { get; private set; }
        protected internal HardwareTree HardwareTreeInternal { get; private set; }

        /// <summary>Called once the hardware tree is built and its nodes have their clib access.</summary>
        protected Action<HardwareTree> HardwareTreeInitialized { get; set; }
        protected IPNGDownloadManager DownloadManagerInternal { get; set; }

        protected MessageWrapperClass MessageWrapper
        {
            get { return FeatureManager.MessageWrapper; }
        }

        protected IPlatformObject OwnerPlatform
        {
            get { return this; }
        }

        protected XmlDocument XmlParserInternal
        {
            get { return new XmlDocument(); }
        }

        private AdvancedHardwareNode<IClibPlatformAccess> ProcessorNode
        {
            get { return (AdvancedHardwareNode<IClibPlatformAccess>)HardwareTreeInternal.Root; }
        }
        #endregion

        #region Defined by the platform
        protected abstract PlatformType PlatformTypeInternal { get; }
        protected abstract int GetSubModuleNumber();
        protected abstract IPNGLoader CreateLoaderWrapper();
        protected abstract IPNGDownloadManager NewDownloadManager();
        protected abstract void PrepareForClearFlashStep(IClibAccess clibAccess, IPNGLoader loader);
        protected abstract PlatformNodesBuilder NewPlatformNodesBuilder();
        public abstract string PlatformNodes { get; }
        protected abstract string DisplayNameInternal { get; }

        /// <summary>The board properties read into the processor node, beside those PlatformNodes shows.</summary>
        protected abstract IEnumerable<string> BoardProperties { get; }
        protected abstract string RTApplicationFileFilter { get; }
        protected abstract object NewAutomationFacade();
        #endregion

        #region Entry points of the platform manager
        public string PoName
        {
            get { return PlatformNameInternal; }
        }

        public string DisplayName
        {
            get { return DisplayNameInternal; }
        }

        public int SubModuleNumber
        {
            get { return GetSubModuleNumber(); }
        }

        public string ApplicationFileFilter
        {
            get { return RTApplicationFileFilter; }
        }

        /// <summary>The hardware tree the platform manager shows and invokes menu commands on.</summary>
        public HardwareTree HardwareTree
        {
            get { return HardwareTreeInternal; }
        }

        /// <summary>The automation object the platform hands to automation clients.</summary>
        public object AutomationObject
        {
            get { return NewAutomationFacade(); }
        }

        /// <summary>The extension the platform manager associates with this platform, if any.</summary>
        public IPlatformObject AssociatedExtension { get; set; }

        public event EventHandler<RtaLoadProgressEventArgs> LoadProgressChanged;

        public object GetPlatformInformation(PlatformInformation poInformation)
        {
            return GetPlatformInformationInternal(poInformation);
        }

        public bool HasPlatformInformation(PlatformInformation poInformation)
        {
            return HasPlatformInformationInternal(poInformation);
        }

        public void Connect()
        {
            ConnectToHardware((int)ProcessorStateInternal);
        }

        public void Disconnect()
        {
            DisconnectFromHardware();
        }

        /// <summary>Clears the board's flash: the platform's preparation step, then the loader erases it.</summary>
        public bool ClearFlash()
        {
            IPNGLoader loader = CreateLoaderWrapper();
            using (ClibAccessHelper helper = new ClibAccessHelper(BoardIndexInternal, ConnectionTypeInternal, FeatureManager))
            {
                if (loader == null || helper.PlatformAccess == null || !loader.InitLoader(helper.DriverHandle, () => helper.PlatformAccess.ClibAccess))
                    return false;
                PrepareForClearFlashStep(helper.PlatformAccess.ClibAccess, loader);
                return loader.ClearFlash();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Creation and connection
        /// <summary>Builds the hardware tree and connects it to the board; false when no board is plugged in.</summary>
        public virtual bool Create(object featureManager, object configuration)
        {
            FeatureManager = (FeatureManager)featureManager;
            HardwareTreeInternal = NewPlatformNodesBuilder().Build();
            OpenAccess();
            if (HardwareTreeInitialized != null)
                HardwareTreeInitialized(HardwareTreeInternal);
            return PlugStateInternal == PlugState.Plugged;
        }

        public virtual void Register(IPlatformRegisterInfo registerInfo)
        {
            registerInfo.Parent = this;
        }

        protected virtual void DisconnectFromHardware()
        {
            CloseAccess();
        }

        /// <summary>Connects again; the simulated board reports its running state itself.</summary>
        protected virtual void ConnectToHardware(int runningState)
        {
            OpenAccess();
        }

        private void OpenAccess()
        {
            nodeAccess = clibAccessMgmt.CreatePlatformAccess(GetClibPlatformInfo(), false);
            PlugStateInternal = nodeAccess == null ? PlugState.NotPlugged : PlugState.Plugged;
            HardwareConnectionStateInternal = nodeAccess == null ? ConnectionState.Disconnected : ConnectionState.Connected;
            SetNodeSources(nodeAccess);
            if (nodeAccess != null)
            {
                ProcessorStateInternal = nodeAccess.GetBoardProperty("ProcessorState") as ProcessorState? ?? ProcessorState.NotUpAndRunning;
                UpdateProperties(BoardProperties.Concat(ProcessorNode.PropertyNames).Distinct().ToList());
            }
        }

        private void CloseAccess()
        {
            if (nodeAccess != null)
                nodeAccess.Dispose();
            nodeAccess = null;
            HardwareConnectionStateInternal = ConnectionState.Disconnected;
            if (HardwareTreeInternal != null)
                SetNodeSources(null);
        }

        private void SetNodeSources(IClibPlatformAccess access)
        {
            foreach (AdvancedHardwareNode<IClibPlatformAccess> node in FindNodes(n => true).OfType<AdvancedHardwareNode<IClibPlatformAccess>>())
                node.Source = access;
        }

        /// <summary>Reads the named properties into the processor node: platform information where the platform has it, else the board's.</summary>
        protected void UpdateProperties(IEnumerable<string> propertyNames)
        {
            foreach (string name in propertyNames)
            {
                PlatformInformation information;
                bool isInformation = Enum.TryParse(name, out information) && HasPlatformInformationInternal(information);
                ProcessorNode.SetProperty(name, isInformation ? GetPlatformInformationInternal(information) : nodeAccess.GetBoardProperty(name));
            }
        }

        protected IEnumerable<IOPlatform> GetIOPlatforms()
        {
            if (nodeAccess == null)
                return new IOPlatform[0];
            return nodeAccess.SubItems.Select(item => new IOPlatform(item)).ToList();
        }

        protected void DestroyIOPlatforms()
        {
            ioPlatforms.Clear();
        }

        protected IClibPlatformInfo GetClibPlatformInfo()
        {
            return new ClibPlatformInfo(ConnectionTypeInternal, PortAddressInternal);
        }

        protected IEnumerable<IHardwareNode> FindNodes(Func<IHardwareNode, bool> match)
        {
            return HardwareTreeInternal.FindNodes(match);
        }

        protected IHardwareNode FindHardwareNode(IEnumerable<IHardwareNode> nodes, Func<IHardwareNode, bool> match)
        {
            return HardwareTree.Descendants(nodes).FirstOrDefault(match);
        }

        protected BaseMessage NewMessageWithModuleName(BaseMessage message, string moduleName)
        {
            return message.NewMessageWithModuleName(moduleName);
        }
        #endregion

        #region Menu commands and platform information
        /// <summary>The base class has no menu commands of its own.</summary>
        public virtual object InvokeMenuCommand(object source, int commandId)
        {
            return null;
        }

        public virtual bool GetMenuItemEnabled(object source, int commandId)
        {
            return false;
        }

        protected virtual object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            return null;
        }

        protected virtual bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            return false;
        }
        #endregion

        #region Real-time applications
        public virtual IRealTimeApplications RTApplications { get; set; } = new RealTimeApplications();

        /// <summary>
        /// Loads the application through the platform's download manager, steered by the host's
        /// "DownloadSteerer" feature; the simulated loader always loads the whole application.
        /// </summary>
        public virtual IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options)
        {
            if (DownloadManagerInternal == null)
                DownloadManagerInternal = NewDownloadManager();
            ISteerer steerer = FeatureManager.GetFeature("DownloadSteerer") as ISteerer ?? new DownloadSteerer();
            if (DownloadManagerInternal == null || DownloadManagerInternal.LoadRealTimeApplication(applicationFullPath, steerer) != PNGDownloadResult.Success)
                return null;
            IRealTimeApplication application = new RealTimeApplication(applicationFullPath);
            RTApplications.Add(application);
            return application;
        }

        public IRealTimeApplication LoadMPApplication(string applicationFullPath, LoadOption options)
        {
            return LoadRTApplication(applicationFullPath, options);
        }

        protected void DownloadManager_DownloadProgressed(object sender, RtaLoadProgressEventArgs e)
        {
            DownloadProgressed(e);
        }

        protected virtual void DownloadProgressed(RtaLoadProgressEventArgs e)
        {
            EventHandler<RtaLoadProgressEventArgs> handler = LoadProgressChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                CloseAccess();
        }
    }
}
