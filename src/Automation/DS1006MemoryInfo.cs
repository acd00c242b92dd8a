/*
 * Reports DS1006 memory sizes to automation clients. FlashEPROMSize and L2CacheSize read a
 * property of the processor hardware node and scale it by 1024. The explicit IPmDS1006MemoryInfo
 * getters either re-enter themselves through m_STAInvoker or, when no invoke is required, read the
 * matching class property under an AutomationFlag.
 */
using Diag = System.Diagnostics;
using System;
using System.Runtime.InteropServices;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using DSFINT = torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Foundation;
using torneTec.Common.MessageHandler;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.Common.Automation;

namespace torneTec.PlatformManagement.Platforms.Automation
{
  /// <summary>
  /// Defines the DS1006MemoryInfo class
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ComDefaultInterface(typeof(IPmDS1006MemoryInfo))]
  public class DS1006MemoryInfo : BaseMemoryInfo, IPmDS1006MemoryInfo
  {
    #region Members
    /// <summary>
    /// Per-instance invoker shared by the three explicit getters.
    /// </summary>
    STAInvoker m_STAInvoker = new STAInvoker();
    #endregion

    #region Constructors
    /// <summary>
    /// DS1006MemoryInfo constructor 
    /// </summary>
    /// <param name="platform"></param>
    public DS1006MemoryInfo(DSFINT.IPlatformObject platform)
        : base(platform)
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// This is the read-only Flash EPROM Size property
    /// </summary>
    public int FlashEPROMSize
    {
      get
      {
        ThrowIfNotAccessible();
        IHardwareNode procNode = GetProcessorNode();
        IHardwareProperty prop = procNode.GetProperty("FlashEPROMSize");
        // A missing property or a null value yields 0 instead of an exception. Otherwise the value
        // is scaled, so a stored 512 becomes 524288. After scaling, stored values above 2097151 no
        // longer fit in an int.
        if (prop != null && prop.Value != null)
        return Convert.ToInt32(prop.Value) * 1024;
        else return 0;
      }
    }

    /// <summary>
    /// This is the read-only L2 Cache Size property
    /// </summary>
    public int L2CacheSize
    {
      get
      {
        ThrowIfNotAccessible();
        IHardwareNode procNode = GetProcessorNode();
        IHardwareProperty prop = procNode.GetProperty("L2CacheSize");
        // Same scaling as FlashEPROMSize but with no missing-value branch: a stored 256 gives
        // 262144, and Convert.ToInt32 turns a null value into 0.
        return Convert.ToInt32(prop.Value) * 1024;
      }
    }
    #endregion



    #region Automation Properties


    #region IPmDS1006MemoryInfo Members

    #region L2CacheSize Property

    int IPmDS1006MemoryInfo.L2CacheSize
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<Int32> d = (STAInvoker.STACallWrapper<Int32>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Int32>), this, "torneTec.PlatformManagement.Automation.IPmDS1006MemoryInfo.get_L2CacheSize");
          // Call is handed a delegate to this same getter by its full interface-qualified name, so
          // the routed pass re-enters here and must find InvokeRequired false.
          return m_STAInvoker.Call<Int32>(d);
        }
        using (new AutomationFlag(true))
          return L2CacheSize;
      }
    }

    #endregion
    #region GlobalRAMSize Property

    int IPmDS1006MemoryInfo.GlobalRAMSize
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<Int32> d = (STAInvoker.STACallWrapper<Int32>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Int32>), this, "torneTec.PlatformManagement.Automation.IPmDS1006MemoryInfo.get_GlobalRAMSize");
          return m_STAInvoker.Call<Int32>(d);
        }
        // The simple name binds to the class property, not to this explicit getter, so no
        // recursion happens on this path.
        using (new AutomationFlag(true))
          return GlobalRAMSize;
      }
    }

    #endregion

    #region FlashEPROMSize Property

    int IPmDS1006MemoryInfo.FlashEPROMSize
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<Int32> d = (STAInvoker.STACallWrapper<Int32>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Int32>), this, "torneTec.PlatformManagement.Automation.IPmDS1006MemoryInfo.get_FlashEPROMSize");
          return m_STAInvoker.Call<Int32>(d);
        }
        // FlashEPROMSize here is the public property above, so automation callers also get its 0
        // fallback for a missing value.
        using (new AutomationFlag(true))
          return FlashEPROMSize;
      }
    }
    #endregion


    #endregion
    #endregion
  }
}
