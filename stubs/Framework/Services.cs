// Stand-in for the engineering framework: the service interfaces that a snap-in asks its context for.
// The engineering host implements them.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Common.Services
{
  public interface IGlobalSelectionService
  {
    event EventHandler SelectionChanged;
    object PrimarySelection { get; }
  }

  public interface IConfiguration
  {
    string BaseDirectory { get; }
    string GetSubdirectory(string name);
  }
}

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization
{
  /// <summary>
  /// Reads the stored objects out of dragged or copied data.
  /// </summary>
  public interface IProjectMerger
  {
    IList GetRootObjects();
  }

  public interface IFormatterService
  {
    IProjectMerger GetProjectMerger(IServiceProvider context, IDataObject data);
  }
}

namespace Siemens.Welrator.Hmi.Utah.Device
{
  public interface IHmiDeviceProxy
  {
    IHmiObject BaseHmiObject { get; }
  }

  public interface IDeviceProxyService
  {
    bool CheckProxyExists(Type hmiType, Type deviceType);
    Type GetDeviceProxyType(Type hmiType, Type deviceType);
  }

  public interface IDeviceTypeService
  {
    object GetDeviceTypeProxy(IHmiObject hmiObject);
  }

  public class DeviceTypeInfo
  {
    public DeviceTypeInfo(Type deviceType)
    {
      DeviceType = deviceType;
    }

    public Type DeviceType { get; }
  }

  public delegate void DeviceTypeChangeEventHandler(object sender, DeviceTypeChangeEventArgs e);

  public class DeviceTypeChangeEventArgs : EventArgs
  {
    public DeviceTypeChangeEventArgs(DeviceTypeInfo newDeviceTypeInfo)
    {
      NewDeviceTypeInfo = newDeviceTypeInfo;
    }

    public DeviceTypeInfo NewDeviceTypeInfo { get; }
  }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX.Design.Services
{
  /// <summary>
  /// The site of a screen item view, which knows the stored item behind it.
  /// </summary>
  public interface IUtahSite : ISite
  {
    IHmiObject HmiObject { get; }
  }
}
