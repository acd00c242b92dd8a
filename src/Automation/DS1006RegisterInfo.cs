/*
 * Holds connection settings for a DS1006 platform and exposes them as the IPmDS1006RegisterInfo
 * COM interface. Each explicit getter and setter either re-enters itself through m_STAInvoker when
 * InvokeRequired is true, or runs the matching class property inside an AutomationFlag scope. The
 * ConnectionType and NetClient setters read that flag. Once the object has a Parent, automated
 * writes to them throw a COMException and non-automated writes are ignored, so they are stored
 * only while Parent is null. Type is fixed to DS1006 and has no setter.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Automation;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.PlatformObjects;

namespace torneTec.PlatformManagement.Platforms.Automation
{
  /// <summary>
  /// Defines the DS1006RegisterInfo class
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ComDefaultInterface(typeof(IPmDS1006RegisterInfo))]
  public class DS1006RegisterInfo : torneTec.PlatformManagement.PlatformObjects.RegisterInfo.RegisterInfoBase, IPmDS1006RegisterInfo
  {
    #region Member Variables
    /// <summary>
    /// One invoker per instance; every explicit accessor below consults it.
    /// </summary>
    STAInvoker m_STAInvoker = new STAInvoker(); 
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor of DS1006RegisterInfo, Initializes a new instance of the <see cref="DS1006RegisterInfo"/> class.
    /// </summary>
    public DS1006RegisterInfo()
    {
    }
    #endregion

    #region Public Methods and Properties
    #region ProcessorName Property
    string IPmDS1006RegisterInfo.ProcessorName
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // Bound by the explicit member's metadata name, so the string must match the interface's
          // full name and the accessor; a mismatch makes CreateDelegate throw ArgumentException at
          // run time.
          STAInvoker.STACallWrapper<string> d = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.get_ProcessorName");
          return m_STAInvoker.Call<string>(d);
        }
        using (new AutomationFlag(true))
          return ProcessorName;
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<string> d = (STAInvoker.STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.set_ProcessorName");
          // Setters use the void wrapper and pass value through Call. The routed pass re-enters
          // this setter, and the return that follows keeps the direct assignment from also running
          // on the calling thread.
          m_STAInvoker.Call<string>(d, value);
          return;
        }
        // ProcessorName has no override in this class, so this assignment gets none of the Parent
        // checks applied to ConnectionType and NetClient.
        using (new AutomationFlag(true))
          ProcessorName = value;
      }
    }
    #endregion

    #region NetClient Property
    string IPmDS1006RegisterInfo.NetClient
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<string> d = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.get_NetClient");
          return m_STAInvoker.Call<string>(d);
        }
        using (new AutomationFlag(true))
          return NetClient;
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<string> d = (STAInvoker.STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.set_NetClient");
          m_STAInvoker.Call<string>(d, value);
          return;
        }
        // NetClient binds to the override below, which reads the automation flag set by this using
        // block; without the flag that override would not treat the write as automated.
        using (new AutomationFlag(true))
          NetClient = value;
      }
    }

    #endregion

    #region Address Property
    int IPmDS1006RegisterInfo.PortAddress
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<int> d = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.get_PortAddress");
          return m_STAInvoker.Call<int>(d);
        }
        using (new AutomationFlag(true))
          return PortAddress;
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<int> d = (STAInvoker.STACallWrapperVoid<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<int>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.set_PortAddress");
          m_STAInvoker.Call<int>(d, value);
          return;
        }
        // PortAddress is passed straight to the class property; no Parent or automation check is
        // made here.
        using (new AutomationFlag(true))
          PortAddress = value;
      }
    }

    #endregion

    #region Connection Type Property
    InterfaceConnectionType IPmDS1006RegisterInfo.ConnectionType
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<InterfaceConnectionType> d = (STAInvoker.STACallWrapper<InterfaceConnectionType>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<InterfaceConnectionType>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.get_ConnectionType");
          return m_STAInvoker.Call<InterfaceConnectionType>(d);
        }
        using (new AutomationFlag(true))
          return ConnectionType;
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<InterfaceConnectionType> d = (STAInvoker.STACallWrapperVoid<InterfaceConnectionType>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<InterfaceConnectionType>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.set_ConnectionType");
          m_STAInvoker.Call<InterfaceConnectionType>(d, value);
          return;
        }
        // Setting ConnectionType through automation on an object that has a Parent throws from the
        // override below, inside this flag scope.
        using (new AutomationFlag(true))
          ConnectionType = value;
      }
    }

    #endregion

    #region Type Property
    /// <summary>
    /// Read-only on the interface because the class Type property has only a getter.
    /// </summary>
    PlatformType IPmDS1006RegisterInfo.Type
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<PlatformType> d = (STAInvoker.STACallWrapper<PlatformType>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<PlatformType>), this, "torneTec.PlatformManagement.Automation.IPmDS1006RegisterInfo.get_Type");
          return m_STAInvoker.Call<PlatformType>(d);
        }
        using (new AutomationFlag(true))
          return Type;
      }
    }

    #endregion

    /// <summary>
    /// This property identifies the platform type. It is of type <see cref="PlatformType"/>.
    /// </summary>
    public override PlatformType Type
    {
      get
      {
        // Constant, independent of any stored state.
        return PlatformType.DS1006;
      }
    }

    /// <summary>
    /// This property specifies the interface type of the connection to the board. 
    /// </summary>
    public override InterfaceConnectionType ConnectionType
    {
      get
      {
        return base.ConnectionType;
      }
      set
      {
        // Case trace: with a Parent and an automated call, the setter throws. With a Parent and no
        // automation, the value falls through both checks and stays unchanged. With no Parent, the
        // value is stored whether automated or not.
        if ((this.Parent != null) && (AutomationFlag.IsAutomated))
          throw new COMException(global::torneTec.PlatformManagement.PlatformObjects.Properties.Resources.PropertyNotAvailable);

        if (this.Parent == null)
          base.ConnectionType = value;
      }
    }

    /// <summary>
    /// This is the Net Client property. If the Net client has a name it can be found in this property.
    /// </summary>
    public override string NetClient
    {
      get
      {
        return base.NetClient;
      }
      set
      {
        // Same rule as ConnectionType: only an unparented object accepts a new NetClient, and an
        // automated write to a parented one raises a COMException with the PropertyNotAvailable
        // resource text.
        if ((this.Parent != null) && (AutomationFlag.IsAutomated))
          throw new COMException(global::torneTec.PlatformManagement.PlatformObjects.Properties.Resources.PropertyNotAvailable);

        if (this.Parent == null)
          base.NetClient = value;
      }
    }
    #endregion
  }
}
