// Stand-in for the engineering host program: an open project in memory, with the managers and services
// that the framework hands to its snap-ins, and the loading of the dynamics snap-in.
using System;
using System.ComponentModel.Design;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Dynamics;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.Scripting;

namespace Siemens.Welrator.Hmi.Utah.Host
{
  public class EngineeringHost
  {
    public const string ScreenChange = "BEC8F1E5-2AB1-45F6-AD91-1D37C469EB91";
    public const string PopupScreen = "9E00F62E-94CF-4D5E-903C-0DC21B8239FD";
    public const string ButtonKeyDown = "EE5B8808-8ED1-4E16-885B-61BD1A07F157";
    public const string ButtonKeyUp = "F101FD67-A5C7-4288-94FD-D77A9C4C8ED1";

    public EngineeringHost()
    {
      Context.AddService(typeof(IManagerHost), Managers);
      Context.AddService(typeof(ISnapInHost), SnapIns);
      Context.AddService(typeof(EventManager), Events);
      Context.AddService(typeof(IGlobalSelectionService), Selection);
      Context.AddService(typeof(IConfiguration), new Configuration());
      Context.AddService(typeof(IFormatterService), new FormatterService());
      Context.AddService(typeof(IDeviceProxyService), new DeviceProxyService());
      Context.AddService(typeof(IDeviceTypeService), DeviceTypes);
      Context.AddService(typeof(IDynamicChangedService), DynamicChanged);
      foreach (Type hmiType in new[] { typeof(HmiFolder), typeof(HmiTag), typeof(HmiScreen), typeof(HmiPopupScreen), typeof(HmiScreenItem),
        typeof(HmiFunctionList), typeof(HmiFunctionListEntry), typeof(HmiParameterInstance) })
      {
        Managers.Add(hmiType, new HmiObjectManager(hmiType, Context));
      }
      Managers.Add(typeof(HmiSystemFunction), new SystemFunctionManager(Context));
      Managers.Add(typeof(HmiDynamic), new DynamicManager(Context));

      Activate[] screenChange = { new Activate("ScreenItem", "Button Switch", "OnClick"), new Activate("ScreenItem", "Softkey", "OnKeyDown OnKeyUp") };
      AddSystemFunction(ScreenChange, "ActivateScreen", 2, screenChange);
      AddSystemFunction(PopupScreen, "ShowPopupScreen", 7, screenChange);
      AddSystemFunction(ButtonKeyDown, "PressButton", 1, new Activate("ScreenItem", "Softkey", "OnKeyDown"));
      AddSystemFunction(ButtonKeyUp, "ReleaseButton", 1, new Activate("ScreenItem", "Softkey", "OnKeyUp"));
      UtahApplication.ManagerContext = Context;
    }

    public ServiceContainer Context { get; } = new ServiceContainer();
    public ManagerHost Managers { get; } = new ManagerHost();
    public SnapInRegistry SnapIns { get; } = new SnapInRegistry();
    public EventManager Events { get; } = new EventManager();
    public SelectionService Selection { get; } = new SelectionService();
    public DeviceTypeService DeviceTypes { get; } = new DeviceTypeService();
    public DynamicChangedService DynamicChanged { get; } = new DynamicChangedService();
    public SnapInBase SnapIn { get; private set; }
    public DynamicManager DynamicManager => (DynamicManager)Managers[typeof(HmiDynamic)];

    /// <summary>
    /// Creates the snap-in that carries [UtahSnapIn] and attaches it, as the framework does.
    /// </summary>
    public SnapInBase Load()
    {
      Type snapInType = typeof(DynamicManager).Assembly.GetTypes().First(type => type.IsDefined(typeof(UtahSnapInAttribute), false));
      SnapIn = (SnapInBase)Activator.CreateInstance(snapInType);
      SnapIn.Attach(Context);
      return SnapIn;
    }

    public void Unload()
    {
      SnapIn.PreDetach(false);
      SnapIn.Detach();
    }

    public IHmiObject Create(Type hmiType, string name) => Create(hmiType, name, HmiObjectHandle.Empty);

    public IHmiObject Create(Type hmiType, string name, HmiObjectHandle parent) => Managers[hmiType].CreateHmiObject(parent, name);

    /// <summary>
    /// Stores a screen item under the parent and returns its view, sited with the item.
    /// </summary>
    public T AddItem<T>(IHmiObject parent, string name) where T : ScreenItemBase, new()
    {
      HmiScreenItem item = (HmiScreenItem)Create(typeof(HmiScreenItem), name, parent.Handle);
      item.SubType = typeof(T);
      item.Proxy = typeof(Softkey).IsAssignableFrom(typeof(T)) ? new SoftkeyProxy(item) : new ItemProxy(item);
      T view = new T();
      view.Site = new UtahSite(view, item);
      return view;
    }

    /// <summary>
    /// Tells the snap-ins that the user switched to a view of the given snap-in (null: no view).
    /// </summary>
    public void SelectView(object snapIn)
    {
      Events["ViewSelectedEvent"].Targets.Raise(this, new ViewSelectedEventArgs(snapIn == null ? null : new EditorView(snapIn)));
    }

    public void ChangeDeviceType(Type deviceType)
    {
      DeviceTypes.DeviceType = deviceType;
      Events["DeviceTypeChanged"].Targets.Raise(this, new DeviceTypeChangeEventArgs(new DeviceTypeInfo(deviceType)));
    }

    private void AddSystemFunction(string id, string name, int parameterCount, params Activate[] activates)
    {
      HmiSystemFunction systemFunction = (HmiSystemFunction)((ISystemFunctionManager)Managers[typeof(HmiSystemFunction)]).GetOrCreateHmiObject(new Guid(id));
      systemFunction.Name = name;
      systemFunction["ParameterCount"] = parameterCount;
      systemFunction["Activates"] = activates;
    }
  }
}
