using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.IOPlatforms;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.PlatformManagement.Platforms.Automation;
using torneTec.PlatformManagement.Platforms.Messages1006.Messages;
using torneTec.PlatformManagement.Platforms.Properties;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// Implements the DS1006 platform of the platform manager.
    /// </summary>
    [ComDefaultInterface(typeof(IRTApplicationSupportingPlatform))]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class DS1006Platform : PhsBasePlatformNG, IIOBoardSupportingPlatform, IMCInformation, IFlashSupportingPlatform, IMultiprocessorMember
    {
        /// <summary>
        /// The local automation object of the platform.
        /// </summary>
        private DS1006PlatformAutomation automationFacade;

        /// <summary>
        /// Indicates the number of available Cores in the board. Cores which are not used by other applications.
        /// </summary>
        private int availableNoOfCores = 1;

        /// <summary>
        /// Indicates the number of Cores in the board
        /// </summary>
        private int totalNoOfCores = 1;

        /// <summary>
        /// Indicates the current core number
        /// </summary>
        private int currentCoreNumber;

        /// <summary>
        /// The corresponding mc-system number.
        /// </summary>
        private int mcSystemNumber = -1;

        /// <summary>
        /// Set only in GetClibMcInformation, and only when the clib reports multicore information
        /// for the processor board.
        /// </summary>
        private bool isPartOfMc;

        /// <summary>
        /// Shared by all instances. Each list entry holds the port addresses of every core of one
        /// multicore system, and the entry's index is its system number.
        /// </summary>
        private static Dictionary<InterfaceConnectionType, List<IEnumerable<int>>> s_mcInfo
            = new Dictionary<InterfaceConnectionType, List<IEnumerable<int>>>();

        /// <summary>
        /// Set from outside through IMultiprocessorMember.
        /// </summary>
        private bool isMpMember;

        /// <summary>
        /// Returned as the ProcessorName platform information. Setting it through
        /// IMultiprocessorMember refreshes the ProcessorName property.
        /// </summary>
        private string processorName = string.Empty;

        /// <summary>
        /// While true, download progress is not passed on to the base class. This keeps
        /// single-board progress reporting quiet during multiprocessor calls.
        /// </summary>
        private bool mpCallRunning;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DS1006Platform class.
        /// </summary>
        public DS1006Platform()
            : base(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DS1006Platform class.
        /// </summary>
        /// <param name="creationInfos">Informations about the creation from the platform manager.</param>
        /// <param name="platformName">Name of the platform.</param>
        public DS1006Platform(IPlatformCreationInfo creationInfos, string platformName)
            : base(creationInfos, platformName)
        {
        }
        #endregion

        #region base overrides
        /// <summary>
        /// The type of the DS1006 platform module.
        /// </summary>
        protected override PlatformType PlatformTypeInternal
        {
            get { return PlatformType.DS1006; }
        }

        /// <summary>
        /// Returns the number of the DS1006 Platform Component module.
        /// </summary>
        /// <returns></returns>
        protected override int GetSubModuleNumber()
        {
            return int.Parse(Resources.DS_SUBMODUL);
        }

        /// <summary>
        /// Create the hardware part of the platform and is typically called during BuildClassic execution.
        /// </summary>
        /// <param name="featureManager">Access to the current FeatureManager object for debug and device implementations.</param>
        /// <param name="configuration">Optional board configuration object.</param>
        public override bool Create(object featureManager, object configuration)
        {
            // Runs once the hardware tree exists, because only then is clib access available on
            // the processor board node.
            HardwareTreeInitialized = tree =>
            {
                //There is already clib access available
                GetClibMcInformation();
            };

            // IO platforms are added only after the base creation succeeds.
            bool res = base.Create(featureManager, configuration);
            if (res)
            {
                //Add the IO-Boards of this platform
                ioPlatforms.AddRange(GetIOPlatforms());
            }
            return res;
        }

        /// <summary>
        /// Register the platform in the platform registry.
        /// </summary>
        /// <param name="registerInfo">Informations about the registration from the platform manager.</param>
        public override void Register(IPlatformRegisterInfo registerInfo)
        {
            base.Register(registerInfo);

            //Should there be any DS230x IO boards
            if (ioPlatforms.Any(x => !string.IsNullOrEmpty(x.BoardType) && x.BoardType.ToLower().StartsWith("ds230")))
            {
                using (DS230xDetection detection = new DS230xDetection(MessageWrapper, FeatureManager, null))
                {
                    //=> try to find DS230x alias names
                    detection.DetectDs230xBoards(this);
                }
            }
        }

        /// <summary>
        /// Disconnects from the target hardware. 
        /// </summary>
        protected override void DisconnectFromHardware()
        {
            //Break the links to the IO-Boards, which are associated with this platform
            DestroyIOPlatforms();

            base.DisconnectFromHardware();
        }

        /// <summary>
        /// Do the connecting to the target hardware. 
        /// </summary>
        protected override void ConnectToHardware(int runningState)
        {
            base.ConnectToHardware(runningState);

            //Add the IO-Boards of this platform
            ioPlatforms.AddRange(GetIOPlatforms());

            // Unlike in Register, the DS230x detection here runs whether or not any DS230x board
            // was found.
            using (DS230xDetection detection = new DS230xDetection(MessageWrapper, FeatureManager, null))
            {
                //=> try to find DS230x alias names
                detection.DetectDs230xBoards(this);
            }
        }

        /// <summary>
        /// Creates the platform specific loader.
        /// </summary>
        /// <returns>the loader created by the object factory</returns>
        protected override IPNGLoader CreateLoaderWrapper()
        {
            IObjectFactory factory = FeatureManager as IObjectFactory;
            // The board index is passed so the loader addresses this board. If the feature manager
            // is not an IObjectFactory, the cast yields null and the call throws.
            return factory.CreateFromQualifiedName<IPNGLoader>(ObjectFactoryTypeNames.DS1006Loader, false, new object[] { BoardIndexInternal });
        }

        /// <summary>
        /// Creates the platform specific download manager.
        /// </summary>
        /// <returns>the platform specific download manager instance</returns>
        protected override IPNGDownloadManager NewDownloadManager()
        {
            IPNGDownloadManager downloadMgt = null;
            //create our own clib access
            IClibPlatformInfo info = GetClibPlatformInfo();
            // The download manager gets its own clib platform access, separate from the one on the
            // hardware tree node. If no access can be created, no download manager is returned.
            IClibPlatformAccess clibPlatformAccess = clibAccessMgmt.CreatePlatformAccess(info, true);
            if (clibPlatformAccess != null)
            {
                //Create our loader
                IPNGLoader loader = CreateLoaderWrapper();
                if (loader != null)
                {
                    downloadMgt = new DS1006DownloadManager(loader, this, MessageWrapper,
                                              DownloadManager_DownloadProgressed,
                                              clibPlatformAccess, clibAccessMgmt.DriverHandle);

                }
            }
            // Returns null when either the clib access or the loader could not be created.
            return downloadMgt;
        }

        /// <summary>
        /// Implements the hardware specific part of the clear flash step.
        /// </summary>
        /// <param name="clibAccess">Reference to the current ClibAccess instance.</param>
        /// <param name="loader">Reference to the current active instance of the PNGLoader.</param>
        protected override void PrepareForClearFlashStep(IClibAccess clibAccess, IPNGLoader loader)
        {
            try
            {
                // The board lock is taken after unlocking the program and released once the loader
                // has started the hardware check loop, also when the loop fails.
                clibAccess.UnlockProgram();
                clibAccess.LockBoard();
                try
                {
                    loader.StartHardwareCheckLoop();
                }
                finally
                {
                    clibAccess.UnlockBoard();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get the m/c information
        /// </summary>
        private void GetClibMcInformation()
        {
            // The result of this call is discarded. The processor board node is looked up again on
            // the next line.
            this.FindNodes(node => node.HardwareType == "ProcessorBoard");
            IHardwareNode procBoardNode = HardwareTreeInternal.FindNodes(x => x.HardwareType == "ProcessorBoard").FirstOrDefault();
            AdvancedHardwareNode<IClibPlatformAccess> testNode = procBoardNode as AdvancedHardwareNode<IClibPlatformAccess>;
            if (testNode != null)
            {
                IClibPlatformAccess clibAccess = testNode.Source;
                if (clibAccess != null)
                {
                    IClibMcInformation clibInfo = clibAccess.McInformation;
                    if (clibInfo != null)
                    {
                        // The board counts as multicore only when the clib reports multicore
                        // information. Otherwise the core counts stay at their defaults of one
                        // core, with current core zero.
                        isPartOfMc = true;
                        currentCoreNumber = clibInfo.CurrentCoreNumber;
                        availableNoOfCores = clibInfo.AvailableCoreNumber;
                        totalNoOfCores = clibInfo.TotalCoreNumber;
                    }
                }
            }

            if (isPartOfMc)
            {
                //Calculate mc-system number
                List<IEnumerable<int>> systemInfos;
                // The system lists are static and kept per connection type, so all instances of
                // this platform in the process share them. The same port address on another
                // connection type counts as a separate system.
                if (!s_mcInfo.TryGetValue(ConnectionTypeInternal,out systemInfos))
                {
                    systemInfos = new List<IEnumerable<int>>();
                    s_mcInfo[ConnectionTypeInternal]= systemInfos;
                }
                    // Look up the multicore system that already contains this board's port
                    // address. Boards of one system share an entry, so only the first board of a
                    // system builds the list.
                    int index = systemInfos.FindIndex(x => x.Contains(PortAddressInternal));

                //must be a new system then
                if (index == -1)
                {
                    //calculate all system-internal port addresses
                    List<int> systemPorts = new List<int>();
                    for (int i = 0; i < totalNoOfCores; i++)
                    {
                        // Each core of the system sits 16 port addresses apart, counted from the
                        // current core. Example: port 0x300, current core 1, 3 cores gives 0x2F0,
                        // 0x300 and 0x310.
                        int portAddress = (i - currentCoreNumber) * 16 + PortAddressInternal;
                        systemPorts.Add(portAddress);
                    }

                    systemInfos.Add(systemPorts);
                    // Searching again after the add gives the index of the new entry, which is the
                    // last one in the list.
                    index = systemInfos.FindIndex(x => x.Contains(PortAddressInternal));
                }

                //This is not and equal to index == -1, due to the fact that the
                //mc-info could not be constructed, e.g. no current core number
                if (index != -1)
                {
                    // The mc-system number is the position of the system in the shared list.
                    mcSystemNumber = index;
                }
            }
        }

        /// <summary>
        /// Creates a instance of platform specific PlatformNodesBuilder.
        /// </summary>
        /// <returns>the new instance of the PlatformNodesBuilder</returns>
        protected override PlatformNodesBuilder NewPlatformNodesBuilder()
        {
            return new PlatformNodesBuilder(this, this.FeatureManager, this.XmlParserInternal, Resources.PlatformNodes);
        }

        /// <summary>
        /// Gets the collection of the implicit properties to be shown in the nodes of the platform's hardware tree.
        /// </summary>
        public override string PlatformNodes
        {
            get { return Resources.PlatformNodes; }
        }

        /// <summary>
        /// Gets the display name of the platform, composed of the platform name and the platform type.
        /// </summary>
        protected override string DisplayNameInternal
        {
            get { return this.PlatformNameInternal + " [" + Resources.PlatformTypeString + "]"; }
        }
        #endregion

        /// <summary>Invokes the menu command of the hardware node. </summary>
        /// <exception cref="Exception">Thrown when the Command fails.</exception>
        /// <param name="source">The source</param>
        /// <param name="commandId"></param>
        public override object InvokeMenuCommand(object source, int commandId)
        {
            object returnValue = null;
            IHardwareNode srcNode = source as IHardwareNode;
            if (srcNode != null)
            {
                switch (commandId)
                {
                    // Command 6 clears the flash through the feature manager's flash provider. It
                    // does nothing if no provider is registered, and it always returns null.
                    case 6:
                        IFlashManagementProvider prov = FeatureManager.GetFeature("FlashManagementProvider") as IFlashManagementProvider;
                        if (prov != null)
                        {
                            //this is my flash supporting platform...
                            prov.ClearFlash(this);
                        }
                        break;
                    default:
                        returnValue = base.InvokeMenuCommand(source, commandId);
                        break;
                }
            }
            return returnValue;
        }

        /// <summary>Returns a value indicating whether the hardware node's menu item should be enabled or disabled.</summary>
        /// <returns>value indicating whether the hardware node's menu item should be enabled or disabled</returns>
        /// <param name="source">The source</param>
        /// <param name="commandId"></param>
        /// <exception cref="Exception">Thrown when the Command fails.</exception>
        public override bool GetMenuItemEnabled(object source, int commandId)
        {
            IHardwareNode srcNode = source as IHardwareNode;
            bool isEnabled = false;
            if (srcNode != null)
            {
                switch (commandId)
                {
                    // Command 2 is always enabled for hardware nodes. Sources that are not
                    // hardware nodes get every command disabled.
                    case 2:
                        isEnabled = true;
                        break;
                    default:
                        isEnabled = base.GetMenuItemEnabled(source, commandId);
                        break;
                }
            }
            return isEnabled;
        }

        /// <summary>List of connected i/o boards.</summary>
        public IEnumerable<IIOBoard> IOBoards
        {
            get
            {
                return ioPlatforms.Cast<IIOBoard>();
            }
        }

        /// <summary> returns the current core number </summary>
        /// <returns>current core number</returns>
        public long GetCurrentCoreNumber()
        {
            return currentCoreNumber;
        }

        /// <summary> returns the number of available cores </summary>
        /// <returns>number of available cores</returns>
        /// <remarks> doesn't check whether a core is currently in use or not </remarks>
        public long GetNumberOfAvailableCores()
        {
            return availableNoOfCores;
        }

        /// <summary> returns the number of cores in the board </summary>
        /// <returns>the number of cores </returns>
        public long GetTotalNumberOfCores()
        {
            return totalNoOfCores;
        }

        /// <summary> returns where the platform is part of an multicore board </summary>
        /// <returns>true if the platform is part of a multicore board</returns>
        public bool InstanceIsMCDevice()
        {
            return isPartOfMc;
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                List<IEnumerable<int>> systemInfos;
                // This board's port is removed from its system's entry in the shared static table.
                // The entry keeps its place, so the system numbers of the other entries stay valid
                // and the other cores of the same system still find it.
                if (s_mcInfo.TryGetValue(ConnectionTypeInternal, out systemInfos))
                {
                    int index = systemInfos.FindIndex(x => x.Contains(PortAddressInternal));
                    if (index != -1)
                    {
                        systemInfos[index] = systemInfos[index].Where(port => port != PortAddressInternal).ToList();
                    }
                }
                //callback for destroying the IO-Boards
                DestroyIOPlatforms();

                if (automationFacade != null)
                {
                    automationFacade.Dispose();
                    automationFacade = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Indicate the loading options the platform may support and should be shown in the download window.
        /// </summary>
        public FlashOption Options
        {
            get { return FlashOption.Dialog | FlashOption.FreeMemoryCheck; }
        }

        /// <summary>
        /// Properties to be fetched during off-initialization of the platform. 
        /// </summary>
        protected override IEnumerable<string> BoardProperties
        {
            get
            {
                return new string[]{"BusFrequency",
                                    "ProcessorType",
                                    "ProcessorFrequency",
                                    "ProcessorState",
                                    "ProcessorTemperature",
                                    "GlobalRAMSize",
                                    "L2CacheSize",
                                    "VcmModuleVersion",
                                    "ProcessorName",
                                    "ApplicationName", 
                                    "ApplicationFullPath",
                                    "ApplicationBuildDate"};
            }
        }

        #region GetPlatformInformation        
        /// <summary>
        /// GetPlatformInformation delivers important informations about 
        /// the platform.
        /// </summary>
        protected override object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            object returnValue = null;
            switch (poInformation)
            {
                case PlatformInformation.BoardState:
                    // A board that is unplugged or disconnected reports NoChance whatever the
                    // processor state is.
                    if (PlugStateInternal == PlugState.NotPlugged || HardwareConnectionStateInternal == ConnectionState.Disconnected)
                        returnValue = (int)BoardState.NoChance;
                    else
                        returnValue = (int)BoardState.Ok;
                    break;
                case PlatformInformation.ProcessorState:
                    {
                        if (AssociatedExtension != null)
                        {
                            object info = AssociatedExtension.GetPlatformInformation(poInformation);
                            string infoString = info as string;
                            // A state string from the associated extension takes priority unless
                            // it is "blank" in any letter case.
                            if (infoString != null && !infoString.Equals("blank", StringComparison.InvariantCultureIgnoreCase))
                                return info;
                        }

                        //switch to the related ProcessorState-value
                        if (ProcessorStateInternal == ProcessorState.Functioning)
                            returnValue = (int)PHSProcessorState.Functioning;
                        else if (ProcessorStateInternal == ProcessorState.InvalidApplication)
                            returnValue = (int)PHSProcessorState.InvalidApplication;
                        else if (ProcessorStateInternal == ProcessorState.ErrorNoResponse || ProcessorStateInternal == ProcessorState.NotUpAndRunning)
                            returnValue = (int)PHSProcessorState.Error;
                        else
                            returnValue = (int)PHSProcessorState.NotUpAndRunning;
                        break;
                    }

                case PlatformInformation.PlatformType:
                    returnValue = Resources.PlatformTypeString;
                    break;
                case PlatformInformation.SystemNumber:
                    returnValue = mcSystemNumber;
                    break;
                case PlatformInformation.MCInformation:
                    {
                        IHardwareNode procBoardNode = HardwareTreeInternal.FindNodes(x => x.HardwareType == "ProcessorBoard").FirstOrDefault();
                        AdvancedHardwareNode<IClibPlatformAccess> testNode = procBoardNode as AdvancedHardwareNode<IClibPlatformAccess>;
                        if (testNode != null)
                        {
                            //This method is only called once, but for sure this is done, because
                            //when we's call procBoardNode.BoardProperties...
                            IClibMcInformation clibInfo = testNode.Source.McInformation;
                            // The property is cast to bool unboxed, so a null or non-bool value
                            // throws here.
                            object hasGLMod = testNode.Source.GetBoardProperty("HasGigalinkModule");
                            //No gigalink modul is present, but the board has more than one core
                            if (!(bool)hasGLMod && clibInfo == null)
                            {
                                //Create and submit error message
                                BaseMessage msg = NewMessageWithModuleName(new NoGigalinkModule(PoName), PoName);
                                MessageWrapper.Submit(msg);
                                //Throw exception
                                throw new PlatformMessageException(msg);
                            }

                            if (clibInfo != null)
                            {
                                // If some cores are in use by other applications, the occupied
                                // message is returned instead of the neighbors. This message is
                                // not submitted.
                                if (clibInfo.AvailableCoreNumber != clibInfo.TotalCoreNumber)
                                {
                                    //Create error message
                                    returnValue = NewMessageWithModuleName(new MCCoreOccupied(PoName), PoName);
                                }

                                //Get the boot firmware version , format is X.XX.XXX lets compare 'X.XX'
                                string bootVersion = testNode.Source.GetBootFirmwareVersion();
                                string bootVersionShrinked = bootVersion;
                                
                                // Only the first two parts are compared. Example: "2.3.105"
                                // becomes "2.3", which parses as 2.3 and is below 2.4.
                                if (bootVersion.LongCount(c => c == '.') > 1)
                                {
                                    string[] parts = bootVersion.Split('.');
                                    bootVersionShrinked = parts[0] + "." + parts[1];
                                }
                                
                                double bootVersionNum = 0;
                                // The parse uses the invariant culture, so the '.' separator works
                                // under any locale. If the version cannot be parsed, no
                                // old-firmware message is given.
                                if (double.TryParse(bootVersionShrinked, NumberStyles.Float, CultureInfo.InvariantCulture, out bootVersionNum) && bootVersionNum < 2.4)
                                {
                                    // This replaces an occupied message set above. The firmware
                                    // message is the one that is submitted.
                                    returnValue = NewMessageWithModuleName(new MCOldFirmware(PoName, "2.4", bootVersion), PoName);
                                    this.MessageWrapper.Submit(returnValue as BaseMessage);
                                }
                            }

                            // The gigalink neighbors are returned only when no error message was
                            // produced.
                            if (returnValue == null)
                            {
                                returnValue = testNode.Source.GetGigalinkNeighbors();
                            }
                        }
                    }
                    break;
                case PlatformInformation.ProcessorName:
                    returnValue = this.processorName;
                    break;
                default:
                    returnValue = base.GetPlatformInformationInternal(poInformation);
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Gets a value that shows whether the given information is supported by the derived platform
        /// </summary>
        /// <param name="poInformation">Information id which is in question</param>
        /// <returns>Supported or not</returns>
        protected override bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            bool hasInfo = false;
            switch (poInformation)
            {
                case PlatformInformation.BoardState:
                case PlatformInformation.ProcessorState:
                case PlatformInformation.PlatformType:
                case PlatformInformation.ProcessorName:
                case PlatformInformation.SystemNumber:
                case PlatformInformation.MCInformation:
                    hasInfo = true;
                    break;
                default: hasInfo = base.HasPlatformInformationInternal(poInformation);
                    break;
            }
            return hasInfo;
        }

        #endregion 

        #region LoadRTApplication

        ///<summary>Loads an RTApplication on the platform.</summary>
        ///<param name="applicationFullPath">Full path of the real-time application</param>
        ///<param name="options">Options to specify if the download is to be performed non-incrementally. 1 for non-incremental DLL, or 2 for non-incremental DLL plus reset</param>
        ///<returns>Interface of the newly created application</returns>
        public override IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options)
        {
            return base.LoadRTApplication(applicationFullPath, options);
        }
        #endregion

        #region IRTApplicationSupportingPlatform
        /// <summary>
        /// Collection management of the real-time applications instances.
        /// </summary>
        public override IRealTimeApplications RTApplications
        {
            get
            {
                return base.RTApplications;
            }
            set
            {
                base.RTApplications = value;
            }
        }

        /// <summary>
        /// File filter for the open file dialog to download platform specific RT-Apps
        /// </summary>
        protected override string RTApplicationFileFilter
        {
            get
            {
                return Resources.FileFilter;
            }
        }

        #endregion
        void IMultiprocessorMember.ClearOptionalCPUArray()
        {
            // the clib access is needed...
            AdvancedHardwareNode<IClibPlatformAccess> node = 
                FindHardwareNode(new IHardwareNode[] { HardwareTreeInternal.Root },
                                 n => n.HardwareType == "ProcessorBoard") 
                                  as AdvancedHardwareNode<IClibPlatformAccess>;

            if (node != null)
            {
                try
                {
                    // ProgressHelper sets mpCallRunning for the duration of the call, which quiets
                    // download progress. Clib errors are reported as messages, not thrown.
                    using (new ProgressHelper((isMpCallRunning) => { mpCallRunning = isMpCallRunning; }))
                    {
                        node.Source.ClearOptionalCPUArray();
                    }
                }
                catch (ClibAccessException ex)
                {
                    MessageWrapper.Submit(NewMessageWithModuleName(new ClibError(ex.DspErrorCode), OwnerPlatform.PoName));
                }
            }
        }

        bool IMultiprocessorMember.IsMpMember
        {
            get
            {
                return isMpMember;
            }
            set
            {
                isMpMember = value;
            }
        }

        string IMultiprocessorMember.ProcessorName
        {
            get
            {
                return processorName;
            }
            set
            {
                processorName = value;

                List<string> updateNames = new List<string>();
                updateNames.Add("ProcessorName");
                UpdateProperties(updateNames);
            }
        }

        public IRealTimeApplication LoadMPApplication(string applicationFullPath, LoadOption options)
        {
            IRealTimeApplication app = null;
            //Disables some download manager notifications
            using (new ProgressHelper((isMpCallRunning) => { mpCallRunning = isMpCallRunning; }))
            {
                app = base.LoadMPApplication(applicationFullPath, options);
            }
            return app;
        }

        bool IMultiprocessorMember.ResetRtp()
        {
            if (base.DownloadManagerInternal == null)
            {
                // The download manager is created on first use. NewDownloadManager may return
                // null, which this method handles by returning false.
                base.DownloadManagerInternal = NewDownloadManager();
            }
            
            //=> a loader is needed
            return (DownloadManagerInternal != null && (DownloadManagerInternal as DS1006DownloadManager).PullResetLine());
        }

        bool IMultiprocessorMember.StartHardwareCheckLoop()
        {
            if (base.DownloadManagerInternal == null)
            {
                base.DownloadManagerInternal = NewDownloadManager();
            }
            
            //=> a loader is needed
            return (base.DownloadManagerInternal != null && (base.DownloadManagerInternal as DS1006DownloadManager).StartHWCheckLoop(0));
        }

        bool IMultiprocessorMember.WaitForHardwareCheckLoop(int timeout)
        {
            if (base.DownloadManagerInternal == null)
            {
                base.DownloadManagerInternal = NewDownloadManager();
            }

            bool returnValue = false;

            using (new ProgressHelper((isMpCallRunning) => { mpCallRunning = isMpCallRunning; }))
            {
                // If the download manager could not be created, the result stays false.
                returnValue = (base.DownloadManagerInternal != null && (base.DownloadManagerInternal as DS1006DownloadManager).WaitForHardwareCheckLoop(timeout));
            }

            return returnValue;
        }

        bool IMultiprocessorMember.WriteHWCheckKeyword()
        {
            if (base.DownloadManagerInternal == null)
            {
                base.DownloadManagerInternal = NewDownloadManager();
            }
            //=> a loader is needed
            return (base.DownloadManagerInternal != null && (base.DownloadManagerInternal as DS1006DownloadManager).WriteHWCheckLoopKeyword());
        }

        void IMultiprocessorMember.WriteOptionalCPUArray(IList<int> serialNumbers)
        {       
            // the clib access is needed...
            AdvancedHardwareNode<IClibPlatformAccess> node =
                FindHardwareNode(new IHardwareNode[] { HardwareTreeInternal.Root }, 
                                 n => n.HardwareType == "ProcessorBoard") 
                                    as AdvancedHardwareNode<IClibPlatformAccess>;

            if (node != null)
            {
                try
                {
                    using (new ProgressHelper((isMpCallRunning) => { mpCallRunning = isMpCallRunning; }))
                    {
                        node.Source.WriteOptionalCPUArray(serialNumbers);
                    }
                }
                catch (ClibAccessException ex)
                {
                    MessageWrapper.Submit(NewMessageWithModuleName(new ClibError(ex.DspErrorCode), OwnerPlatform.PoName));
                }
            }
        }

        public bool IsMemberApplicationTerminated()
        {
            if (base.DownloadManagerInternal == null)
            {
                base.DownloadManagerInternal = NewDownloadManager();
            }
            // A missing download manager gives false, as it does without clib access.
            return (DownloadManagerInternal != null && (DownloadManagerInternal as DS1006DownloadManager).IsMemberApplicationTerminated());
        }

        void IMultiprocessorMember.ResetIO()
        {
            if (base.DownloadManagerInternal == null)
            {
                base.DownloadManagerInternal = NewDownloadManager();
            }
            if (DownloadManagerInternal != null)
            {
                (DownloadManagerInternal as DS1006DownloadManager).ResetIO();
            }
        }

        protected override object NewAutomationFacade()
        {
            // One automation facade is created lazily and then reused. Dispose releases it.
            if (automationFacade == null)
                automationFacade = new DS1006PlatformAutomation(this);
            return automationFacade;
        }

        protected override void DownloadProgressed(RtaLoadProgressEventArgs e)
        {
            // Progress is suppressed while a multiprocessor call runs, so the shared download
            // window is not driven by a single board.
            if (!mpCallRunning)
            {
                base.DownloadProgressed(e);
            }
        }
    }
}
