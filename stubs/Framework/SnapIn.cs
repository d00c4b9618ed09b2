// Stand-in for the engineering framework: the frame it loads snap-ins into, its events and views.
// Only the members that the dynamics snap-in and its host call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Framework.ResourceTypes;

namespace Siemens.Welrator.Hmi.Utah.Framework
{
  public static class UtahApplication
  {
    public static object ManagerContext { get; set; }
  }
}

namespace Siemens.Welrator.Hmi.Utah.Framework.Resources
{
  [AttributeUsage(AttributeTargets.Class)]
  public class UtahSnapInAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Class)]
  public class UtahLocalAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Property)]
  public class NotScanAttribute : Attribute { }

  public enum VisibleCases { Tree, Toolbox }

  public enum PreDetachResult { DetachAllowed, DetachDenied }

  public enum DropResult { NotOk, Ok, NeedToConfigure, NeedOverwrite }

  public enum EventPromoteFlags { None, IgnoreHidden }

  public interface IDrop
  {
    DropResult CanDrop(object dataobjectSource, IComponent targetAsComponent);
    DropResult CanDrop(HmiObjectHandle handle, object dataobjectSource, IComponent targetAsComponent);
    bool Drop(object dataobjectSource, IComponent targetAsComponent, bool overwrite);
    bool Drop(HmiObjectHandle handle, object dataobjectSource, IComponent targetAsComponent, bool overwrite);
  }

  /// <summary>
  /// Which snap-in answers for which stored type.
  /// </summary>
  public interface ISnapInHost
  {
    void Add(Type hmiType, object snapIn);
  }

  /// <summary>
  /// The handlers of one named event; takes += and -= of any handler.
  /// </summary>
  public class EventTargets
  {
    private readonly List<Delegate> handlers = new List<Delegate>();

    public int Count => handlers.Count;

    public static EventTargets operator +(EventTargets targets, Delegate handler)
    {
      targets.handlers.Add(handler);
      return targets;
    }

    public static EventTargets operator -(EventTargets targets, Delegate handler)
    {
      targets.handlers.Remove(handler);
      return targets;
    }

    public void Raise(object sender, EventArgs e)
    {
      foreach (Delegate handler in handlers.ToArray())
      {
        handler.DynamicInvoke(sender, e);
      }
    }
  }

  public interface IEvent
  {
    EventTargets Targets { get; set; }
  }

  public class EventManager
  {
    private class NamedEvent : IEvent
    {
      public EventTargets Targets { get; set; } = new EventTargets();
    }

    private readonly Dictionary<string, IEvent> events = new Dictionary<string, IEvent>();

    public IEvent GetEvent(string name, bool create, EventPromoteFlags flags)
    {
      if (!events.TryGetValue(name, out IEvent namedEvent) && create)
      {
        events[name] = namedEvent = new NamedEvent();
      }
      return namedEvent;
    }

    public IEvent this[string name] => GetEvent(name, true, EventPromoteFlags.None);
  }

  /// <summary>
  /// Base of every snap-in. The framework attaches it to a context that serves the manager host, the
  /// snap-in host and the event manager.
  /// </summary>
  public abstract class SnapInBase
  {
    public IServiceProvider Context { get; private set; }
    public IManagerHost ManagerHost => Context.GetService(typeof(IManagerHost)) as IManagerHost;
    public ISnapInHost SnapInHost => Context.GetService(typeof(ISnapInHost)) as ISnapInHost;
    public EventManager EventManager => Context.GetService(typeof(EventManager)) as EventManager;

    public bool Attach(IServiceProvider context)
    {
      Context = context;
      DoSetTypeResponsibility();
      DoCreateResources();
      DoHookEvents();
      return DoAttach();
    }

    public PreDetachResult PreDetach(bool canCloseQuery) => DoPreDetach(canCloseQuery);

    public void Detach() => DoDetach();

    public virtual bool IsVisible(Type hmiType, VisibleCases requestedCase) => true;

    protected abstract void DoSetTypeResponsibility();
    protected abstract void DoCreateResources();
    protected abstract void DoHookEvents();
    protected abstract bool DoAttach();
    protected abstract PreDetachResult DoPreDetach(bool canCloseQuery);

    protected virtual void DoDetach()
    {
    }
  }

  public delegate void ViewSelectedEventHandler(object sender, ViewSelectedEventArgs e);

  public class ViewSelectedEventArgs : EventArgs
  {
    public ViewSelectedEventArgs(IView selectedView)
    {
      SelectedView = selectedView;
    }

    public IView SelectedView { get; }
  }
}

namespace Siemens.Welrator.Hmi.Utah.Framework.ResourceTypes
{
  public interface IView
  {
    object SnapIn { get; }
  }
}
