// Stand-in for the engineering framework: the screen item views of the screen editor, as components
// with the properties, events and attributes that the dynamics snap-in reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;

namespace Siemens.Welrator.Hmi.Utah.GraphX
{
  [AttributeUsage(AttributeTargets.Event)]
  public class ScriptEventAttribute : Attribute { }

  /// <summary>
  /// "ObjectType[.SubType]" of an item, matched against the activates of a system function.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ScriptEventGroupAttribute : Attribute
  {
    public ScriptEventGroupAttribute(string eventgroup)
    {
      Eventgroup = eventgroup;
    }

    public string Eventgroup { get; }
  }

  /// <summary>
  /// The events, by preference, that a drop on an item configures.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class DefaultEventListAttribute : Attribute
  {
    public DefaultEventListAttribute(params string[] defaultEventList)
    {
      DefaultEventList = defaultEventList;
    }

    public IList DefaultEventList { get; }
  }

  public interface IScriptEventGroup
  {
    string GetScriptEventGroup();
  }

  public interface IScreenItemView
  {
    IHmiObject HmiScreenItem { get; }
  }

  /// <summary>
  /// A view of a stored screen item; its site holds the item.
  /// </summary>
  public abstract class ScreenItemBase : Component, IScreenItemView
  {
    public IHmiObject HmiScreenItem => (Site as IUtahSite)?.HmiObject;
  }

  [DefaultProperty("ProcessValue")]
  [ScriptEventGroup("ScreenItem.IOField")]
  public class IOField : ScreenItemBase
  {
    [Dynamic(true)]
    public object ProcessValue { get; set; }
  }

  [ScriptEventGroup("ScreenItem.Button")]
  public class Button : ScreenItemBase { }

  [ScriptEventGroup("ScreenItem.Switch")]
  public class Switch : Button { }

  [ScriptEventGroup("ScreenItem.Softkey")]
  public class Softkey : ScreenItemBase
  {
#pragma warning disable CS0067 // raised by the runtime, not at engineering time
    [ScriptEvent]
    public event EventHandler OnKeyDown;
#pragma warning restore CS0067
  }

  /// <summary>
  /// A group of items; enumerates the views of its items.
  /// </summary>
  public class Group : ScreenItemBase, IEnumerable<IScreenItemView>
  {
    public List<IScreenItemView> Items { get; } = new List<IScreenItemView>();

    public IEnumerator<IScreenItemView> GetEnumerator() => Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
  }

  public class ActiveXContainer : ScreenItemBase { }
  public class WebIOField : IOField { }
  public class WebDateTimeField : IOField { }
  public class WebButton : Button { }
  public class WebSwitch : Switch { }
  public class WebGroup : Group { }
}
