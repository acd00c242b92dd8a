/*
 * Reads DS1006 board details and exposes them to COM automation clients. The public
 * ProcessorTemperature property reads a value from the processor hardware node. Each explicit
 * IPmDS1006BoardDetails getter first asks m_STAInvoker whether the call must be routed. If it
 * must, the getter re-enters itself through the invoker. Otherwise it raises an AutomationFlag for
 * the length of the call and returns the matching class property, so every automation read ends as
 * a plain class property read made under that flag.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.MessageHandler;
using torneTec.Common.Automation;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.PlatformObjects;
using DSFINT = torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.Platforms.Automation
{
  /// <summary>
  /// Defines the DS1006BoardDetails class
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ComDefaultInterface(typeof(IPmDS1006BoardDetails))]
  public class DS1006BoardDetails : BaseBoardDetails, IPmDS1006BoardDetails
  {
    #region Members
    /// <summary>
    /// One invoker per instance, shared by every explicit getter below; its InvokeRequired answer
    /// decides whether a getter runs directly or goes through Call.
    /// </summary>
    STAInvoker m_STAInvoker = new STAInvoker();
    #endregion

    #region Constructor
    /// <summary>
    /// DS1006BoardDetails constructor 
    /// </summary>
    /// <param name="platform"></param>
    public DS1006BoardDetails(DSFINT.IPlatformObject platform)
        : base(platform)
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// This is the read-only Processor Temperature property. 
    /// </summary>
    public double ProcessorTemperature
    {
      get
      {
        // Runs first, so the node lookup below only happens once the accessibility check has
        // passed.
        ThrowIfNotAccessible();
        torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IHardwareNode procNode = GetProcessorNode();
        // The property is looked up by its string key; its value is an object and is converted,
        // not cast, to double, so any IConvertible form such as a boxed float or a numeric string
        // is accepted.
        torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IHardwareProperty prop = procNode.GetProperty("ProcessorTemperature");
        return Convert.ToDouble(prop.Value);
      }
    }

    #region ProcessorTemperature Property
    double IPmDS1006BoardDetails.ProcessorTemperature
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // The delegate is bound by the explicit implementation's metadata name, which is the
          // full interface name plus get_ProcessorTemperature; if the interface or its namespace
          // is renamed, Delegate.CreateDelegate throws ArgumentException at run time instead of
          // failing to compile.
          STAInvoker.STACallWrapper<double> d = (STAInvoker.STACallWrapper<double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<double>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_ProcessorTemperature");
          // Call receives a delegate to this same getter, so the getter runs a second time through
          // the invoker; that pass must see InvokeRequired false, or it would keep re-entering.
          return m_STAInvoker.Call<double>(d);
        }
        // The simple name ProcessorTemperature binds to the public property above, not to this
        // explicit getter, because explicit interface members are not reachable by simple name;
        // the AutomationFlag is held only for that read.
        using (new AutomationFlag(true))
          return ProcessorTemperature;
      }
    }

    #endregion // ProcessorTemperature Property


    #region PortAddress Property

    int IPmDS1006BoardDetails.PortAddress
    {
      get
      {
        // Same two-path pattern as ProcessorTemperature: route through the invoker when required,
        // otherwise read PortAddress under the automation flag.
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<Int32> d = (STAInvoker.STACallWrapper<Int32>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Int32>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_PortAddress");
          return m_STAInvoker.Call<Int32>(d);
        }
        using (new AutomationFlag(true))
          return PortAddress;
      }
    }

    #endregion // PortAddress Property

    #region Processor Type Property

    string IPmDS1006BoardDetails.ProcessorType
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<string> d = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_ProcessorType");
          return m_STAInvoker.Call<string>(d);
        }
        using (new AutomationFlag(true))
          return ProcessorType;
      }
    }

    #endregion // Processor Type Property

    #region Processor State Property

    ProcessorState IPmDS1006BoardDetails.ProcessorState
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // The cast to STACallWrapper<ProcessorState> must match the getter's return type,
          // because CreateDelegate rejects a method whose signature differs from the delegate
          // type.
          STAInvoker.STACallWrapper<ProcessorState> d = (STAInvoker.STACallWrapper<ProcessorState>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<ProcessorState>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_ProcessorState");
          return m_STAInvoker.Call<ProcessorState>(d);
        }
        using (new AutomationFlag(true))
          return ProcessorState;
      }
    }

    #endregion // Processor State Property


    #region Processor Frequency Property
    double IPmDS1006BoardDetails.ProcessorFrequency
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<double> d = (STAInvoker.STACallWrapper<double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<double>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_ProcessorFrequency");
          return m_STAInvoker.Call<double>(d);
        }
        using (new AutomationFlag(true))
          return ProcessorFrequency;
      }
    }

    #endregion // Processor Frequency Property

    #region SerialNumber Property

    int IPmDS1006BoardDetails.SerialNumber
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<Int32> d = (STAInvoker.STACallWrapper<Int32>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Int32>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_SerialNumber");
          return m_STAInvoker.Call<Int32>(d);
        }
        using (new AutomationFlag(true))
          return SerialNumber;
      }
    }

    #endregion // SerialNumber Property

    #region BoardVersion Property

    string IPmDS1006BoardDetails.BoardVersion
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // The method name string must be kept in step with the property name and its interface.
          STAInvoker.STACallWrapper<string> d = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_BoardVersion");
          return m_STAInvoker.Call<string>(d);
        }
        using (new AutomationFlag(true))
          return BoardVersion;
      }
    }

    #endregion // BoardVersion Property

    #region Bus Frequency Property

    double IPmDS1006BoardDetails.BusFrequency
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<double> d = (STAInvoker.STACallWrapper<double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<double>), this, "torneTec.PlatformManagement.Automation.IPmDS1006BoardDetails.get_BusFrequency");
          // A new delegate is created on every routed read; nothing is cached between calls.
          return m_STAInvoker.Call<double>(d);
        }
        using (new AutomationFlag(true))
          return BusFrequency;
      }
    }

    #endregion // Bus Frequency Property

    #endregion
  }
}
