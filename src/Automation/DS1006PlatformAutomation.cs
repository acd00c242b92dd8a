using System;
using System.Runtime.InteropServices;

namespace torneTec.PlatformManagement.Platforms.Automation
{
  /// <summary>
  /// The automation facade of the DS1006 platform: hands out its board details and memory info.
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  public class DS1006PlatformAutomation : IDisposable
  {
    #region Members
    private DS1006Platform platform;
    #endregion

    #region Constructor
    /// <summary>
    /// DS1006PlatformAutomation constructor
    /// </summary>
    /// <param name="platform">The platform the automation objects describe.</param>
    public DS1006PlatformAutomation(DS1006Platform platform)
    {
      this.platform = platform;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The board details of the platform.
    /// </summary>
    public DS1006BoardDetails BoardDetails
    {
      get { return new DS1006BoardDetails(platform); }
    }

    /// <summary>
    /// The memory info of the platform.
    /// </summary>
    public DS1006MemoryInfo MemoryInfo
    {
      get { return new DS1006MemoryInfo(platform); }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Releases the platform; automation objects handed out afterwards refuse every call.
    /// </summary>
    public void Dispose()
    {
      platform = null;
    }
    #endregion
  }
}
