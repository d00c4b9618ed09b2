// Stand-in for the engineering host program: the services, devices and proxies that it puts into the
// context of the snap-ins it loads. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Dynamics;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.Framework.ResourceTypes;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.Scripting;

namespace Siemens.Welrator.Hmi.Utah.Host
{
  /// <summary>
  /// The object managers of the project, by stored type; null for a type without manager.
  /// </summary>
  public class ManagerHost : Dictionary<Type, IHmiObjects>, IManagerHost
  {
    IHmiObjects IManagerHost.this[Type hmiType] => TryGetValue(hmiType, out IHmiObjects manager) ? manager : null;
  }

  public class SnapInRegistry : Dictionary<Type, object>, ISnapInHost { }

  public class SelectionService : IGlobalSelectionService
  {
    private object primarySelection;

    public event EventHandler SelectionChanged;

    public object PrimarySelection
    {
      get => primarySelection;
      set
      {
        primarySelection = value;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// The installation directory is the program's; configuration files lie in its Configs folder.
  /// </summary>
  public class Configuration : IConfiguration
  {
    public string BaseDirectory { get; } = AppDomain.CurrentDomain.BaseDirectory;

    public string GetSubdirectory(string name) => name == "ConfigsPath" ? Path.Combine(BaseDirectory, "Configs") : null;
  }

  /// <summary>
  /// Puts a stored object into dragged data and reads it back.
  /// </summary>
  public class FormatterService : IFormatterService
  {
    private class ProjectMerger : IProjectMerger
    {
      private readonly IDataObject data;

      public ProjectMerger(IDataObject data)
      {
        this.data = data;
      }

      public IList GetRootObjects()
      {
        ArrayList roots = new ArrayList();
        if (data?.GetData(typeof(HmiObjectHandle).FullName) is HmiObjectHandle root)
        {
          roots.Add(root);
        }
        return roots;
      }
    }

    public static DataObject Format(IHmiObject hmiObject) => new DataObject(typeof(HmiObjectHandle).FullName, hmiObject.Handle);

    public IProjectMerger GetProjectMerger(IServiceProvider context, IDataObject data) => new ProjectMerger(data);
  }

  /// <summary>
  /// Finds the device proxy of a stored type by its name, DeviceProxy_ and the type's full name with
  /// underscores; a device type may lack some.
  /// </summary>
  public class DeviceProxyService : IDeviceProxyService
  {
    private const string ProxyPrefix = "Siemens.Welrator.Hmi.Utah.Device.DeviceProxy_";
    private static readonly Dictionary<Type, Type[]> lackingProxies = new Dictionary<Type, Type[]>
    {
      { typeof(KeyPanel), new[] { typeof(PropertyTag) } }
    };

    public bool CheckProxyExists(Type hmiType, Type deviceType) => GetDeviceProxyType(hmiType, deviceType) != null;

    public Type GetDeviceProxyType(Type hmiType, Type deviceType)
    {
      if (lackingProxies.TryGetValue(deviceType, out Type[] lacking) && Array.IndexOf(lacking, hmiType) >= 0)
      {
        return null;
      }
      return typeof(DeviceProxyService).Assembly.GetType(ProxyPrefix + hmiType.FullName.Replace('.', '_'));
    }
  }

  /// <summary>
  /// The project has one device; every object is on it.
  /// </summary>
  public class DeviceTypeService : IDeviceTypeService
  {
    public Type DeviceType { get; set; } = typeof(ComfortPanel);

    public object GetDeviceTypeProxy(IHmiObject hmiObject) => Activator.CreateInstance(DeviceType);
  }

  public class EditorView : IView
  {
    public EditorView(object snapIn)
    {
      SnapIn = snapIn;
    }

    public object SnapIn { get; }
  }

  public class UtahSite : IUtahSite
  {
    public UtahSite(IComponent component, IHmiObject hmiObject)
    {
      Component = component;
      HmiObject = hmiObject;
    }

    public IHmiObject HmiObject { get; }
    public IComponent Component { get; }
    public IContainer Container => null;
    public bool DesignMode => true;
    public string Name { get => HmiObject.Name; set { } }

    public object GetService(Type serviceType) => null;
  }

  public class Activate : IActivate
  {
    public Activate(string objectType, string subType, string eventType)
    {
      ObjectType = objectType;
      SubType = subType;
      EventType = eventType;
    }

    public string ObjectType { get; }
    public string SubType { get; }
    public string EventType { get; }
  }

  /// <summary>
  /// The device's view of a screen item.
  /// </summary>
  public class ItemProxy : IHmiDeviceProxy
  {
    public ItemProxy(IHmiObject baseHmiObject)
    {
      BaseHmiObject = baseHmiObject;
    }

    public IHmiObject BaseHmiObject { get; }
  }

  [DefaultEventList("OnKeyDown")]
  public class SoftkeyProxy : ItemProxy
  {
    public SoftkeyProxy(IHmiObject baseHmiObject) : base(baseHmiObject)
    {
    }
  }
}

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
  /// <summary>
  /// The snap-in behind the screen editor's views.
  /// </summary>
  public class ScreenEditorSnapIn { }
}

namespace Siemens.Welrator.Hmi.Utah.Device
{
  /// <summary>
  /// A panel with every device proxy.
  /// </summary>
  public class ComfortPanel { }

  /// <summary>
  /// A key panel, whose items take no tag connections.
  /// </summary>
  public class KeyPanel { }

  public class DeviceProxy_Siemens_Welrator_Hmi_Utah_Dynamics_HmiDynamic { }

  [DynamicDescription(AssociatedAnimationGroup = new[] { "Events" })]
  public class DeviceProxy_Siemens_Welrator_Hmi_Utah_Dynamics_EventScript { }

  [DynamicDescription(AssociatedAnimationGroup = new[] { "Tags" })]
  public class DeviceProxy_Siemens_Welrator_Hmi_Utah_Dynamics_PropertyTag { }
}
