// Stand-in for the engineering framework: its stored objects, handles and object managers, kept in
// memory. Only the members that the dynamics snap-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
  /// <summary>
  /// Refers to a stored object by its id and the type of its manager; default is Empty.
  /// </summary>
  public struct HmiObjectHandle
  {
    public static readonly HmiObjectHandle Empty = new HmiObjectHandle();

    public HmiObjectHandle(Guid id, Type hmiType)
    {
      Id = id;
      HmiType = hmiType;
    }

    public Guid Id { get; }
    public Type HmiType { get; }
    public bool IsEmpty => Id == Guid.Empty;

    /// <summary>
    /// The object behind the handle, from the manager of its type in the context's manager host.
    /// </summary>
    public IHmiObject GetHmiObject(IServiceProvider context)
    {
      if (IsEmpty)
      {
        return null;
      }
      IManagerHost managerHost = context.GetService(typeof(IManagerHost)) as IManagerHost;
      return managerHost?[HmiType]?.GetHmiObject(Id);
    }

    public static bool operator ==(HmiObjectHandle a, HmiObjectHandle b) => a.Id == b.Id;
    public static bool operator !=(HmiObjectHandle a, HmiObjectHandle b) => a.Id != b.Id;
    public override bool Equals(object obj) => obj is HmiObjectHandle handle && handle == this;
    public override int GetHashCode() => Id.GetHashCode();
  }

  public interface IPropertyTable
  {
    object this[string name] { get; set; }
  }

  public interface IHmiObjectMemberSelector
  {
    bool IsMember(IHmiObject hmiObject);
  }

  public interface IHmiReferences
  {
    /// <summary>
    /// The children of the given type that the selector takes (all of them without selector).
    /// </summary>
    IList GetReferencingObjects(string hmiTypeName, IHmiObjectMemberSelector selector, bool load);
  }

  public interface IHmiObject
  {
    HmiObjectHandle Handle { get; }
    string Name { get; }
    Type SubType { get; }
    HmiObjectHandle Parent { get; }
    object Proxy { get; }
    IHmiObject BaseHmiObject { get; }
    IServiceProvider Context { get; }
    IManagerHost ManagerHost { get; }
    IHmiReferences ForwardReferences { get; }
  }

  public interface IHmiObjects
  {
    IHmiObject GetHmiObject(Guid id);
    IHmiObject CreateHmiObject(HmiObjectHandle parent, string name);
    IHmiObject CreateHmiObject(HmiObjectHandle parent, string name, Hashtable properties);
  }

  public interface IManagerHost
  {
    IHmiObjects this[Type hmiType] { get; }
  }

  public interface IHmiObjectCollection : IEnumerable, IDisposable
  {
    int Count { get; }
    IHmiObject this[int index] { get; }
  }

  public class HmiObjectCollection : List<IHmiObject>, IHmiObjectCollection
  {
    public HmiObjectCollection(IEnumerable<IHmiObject> hmiObjects) : base(hmiObjects)
    {
    }

    public void Dispose()
    {
    }
  }

  public delegate void ObjectChangedEventHandler(object sender, ObjectChangedEventArgs e);

  public class ObjectChangedEventArgs : EventArgs
  {
    public ObjectChangedEventArgs(HmiObjectHandle handle, string propertyName)
    {
      Handle = handle;
      PropertyName = propertyName;
    }

    public HmiObjectHandle Handle { get; }
    public string PropertyName { get; }
  }

  /// <summary>
  /// A stored object: a table of named values, owned by the manager of its type.
  /// </summary>
  public class HmiObject : IHmiObject, IPropertyTable, IHmiReferences
  {
    internal readonly Hashtable values = new Hashtable();
    private HmiObjectManager manager;

    public HmiObjectHandle Handle { get; private set; }
    public string Name { get; set; }
    public Type SubType { get; set; }
    public HmiObjectHandle Parent { get; set; }
    public object Proxy { get; set; }
    public IHmiObject BaseHmiObject => this;
    public IServiceProvider Context => manager.Context;
    public IManagerHost ManagerHost => manager.ManagerHost;
    public IHmiReferences ForwardReferences => this;

    /// <summary>
    /// Setting a value tells the manager's listeners which property changed.
    /// </summary>
    public object this[string name]
    {
      get => values[name];
      set
      {
        values[name] = value;
        manager.OnObjectChanged(this, name);
      }
    }

    internal void Attach(HmiObjectManager manager, Guid id, HmiObjectHandle parent, string name)
    {
      this.manager = manager;
      Handle = new HmiObjectHandle(id, manager.HmiType);
      Parent = parent;
      Name = name;
    }

    public void Delete()
    {
      manager.Remove(this);
    }

    public IList GetReferencingObjects(string hmiTypeName, IHmiObjectMemberSelector selector, bool load)
    {
      HmiObjectManager children = ManagerHost[UtahTypeResolver.Resolve(hmiTypeName)] as HmiObjectManager;
      return new ArrayList(children.Objects.Where(o => o.Parent == Handle && (selector == null || selector.IsMember(o))).ToList());
    }
  }

  /// <summary>
  /// Keeps the objects of one type; raises ObjectChangedEvent when a stored value changes.
  /// </summary>
  public class HmiObjectManager : IHmiObjects
  {
    private readonly List<HmiObject> objects = new List<HmiObject>();

    public HmiObjectManager(Type hmiType, IServiceProvider context)
    {
      HmiType = hmiType;
      Context = context;
    }

    public event ObjectChangedEventHandler ObjectChangedEvent;

    public Type HmiType { get; }
    public IServiceProvider Context { get; }
    public IManagerHost ManagerHost => Context.GetService(typeof(IManagerHost)) as IManagerHost;
    public IEnumerable<HmiObject> Objects => objects;

    public IHmiObject GetHmiObject(Guid id) => objects.Find(o => o.Handle.Id == id);

    public IHmiObject CreateHmiObject(HmiObjectHandle parent, string name) => CreateHmiObject(parent, name, null);

    /// <summary>
    /// The new object holds the given values as they are.
    /// </summary>
    public IHmiObject CreateHmiObject(HmiObjectHandle parent, string name, Hashtable properties) => Create(Guid.NewGuid(), parent, name, properties);

    protected HmiObject Create(Guid id, HmiObjectHandle parent, string name, Hashtable properties)
    {
      HmiObject hmiObject = (HmiObject)Activator.CreateInstance(HmiType);
      hmiObject.Attach(this, id, parent, name);
      if (properties != null)
      {
        foreach (DictionaryEntry entry in properties)
        {
          hmiObject.values[entry.Key] = entry.Value;
        }
      }
      objects.Add(hmiObject);
      return hmiObject;
    }

    internal void Remove(HmiObject hmiObject) => objects.Remove(hmiObject);

    internal void OnObjectChanged(HmiObject hmiObject, string propertyName)
    {
      ObjectChangedEvent?.Invoke(this, new ObjectChangedEventArgs(hmiObject.Handle, propertyName));
    }
  }

  public class HmiFolder : HmiObject { }
  public class HmiTag : HmiObject { }
  public class HmiScreen : HmiObject { }
  public class HmiPopupScreen : HmiObject { }
  public class HmiScreenItem : HmiObject { }

  /// <summary>
  /// Resolves names relative to the root namespace, e.g. ".Dynamics.HmiDynamic", in every loaded assembly.
  /// </summary>
  public static class UtahTypeResolver
  {
    private const string RootNamespace = "Siemens.Welrator.Hmi.Utah";

    public static Type Resolve(string typeName)
    {
      string fullName = typeName.StartsWith(".") ? RootNamespace + typeName : typeName;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        Type type = assembly.GetType(fullName);
        if (type != null)
        {
          return type;
        }
      }
      return null;
    }
  }

  public static class TypeResolver
  {
    public static Type Folder => typeof(HmiFolder);
    public static Type Tag => typeof(HmiTag);
    public static Type ScreenItem => typeof(HmiScreenItem);
    public static Type Dynamic => UtahTypeResolver.Resolve(".Dynamics.HmiDynamic");
    public static Type FunctionList => typeof(Scripting.HmiFunctionList);
    public static Type FunctionListEntry => typeof(Scripting.HmiFunctionListEntry);
    public static Type ParameterInstance => typeof(Scripting.HmiParameterInstance);
    public static Type SystemFunction => typeof(Scripting.HmiSystemFunction);
    public static Type ScreenItemIOField => typeof(GraphX.IOField);
    public static Type ScreenItemButton => typeof(GraphX.Button);
    public static Type ScreenItemSwitch => typeof(GraphX.Switch);
    public static Type ScreenItemSoftkey => typeof(GraphX.Softkey);
    public static Type WebScreenItemIOField => typeof(GraphX.WebIOField);
    public static Type WebScreenItemDateTimeField => typeof(GraphX.WebDateTimeField);
    public static Type WebScreenItemButton => typeof(GraphX.WebButton);
    public static Type WebScreenItemSwitch => typeof(GraphX.WebSwitch);

    public static bool IsTag(Type hmiType) => hmiType == Tag;
    public static bool IsScreen(Type hmiType) => hmiType == typeof(HmiScreen);
    public static bool IsPopupScreen(Type hmiType) => hmiType == typeof(HmiPopupScreen);
    public static bool IsActiveXContainer(Type subType) => subType == typeof(GraphX.ActiveXContainer);
    public static bool IsGraphXGroup(Type viewType) => typeof(GraphX.Group).IsAssignableFrom(viewType);
    public static bool IsGraphXWebGroup(Type viewType) => typeof(GraphX.WebGroup).IsAssignableFrom(viewType);
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class DynamicAttribute : Attribute
  {
    public DynamicAttribute(bool dynamic)
    {
      Dynamic = dynamic;
    }

    public bool Dynamic { get; }
  }

  /// <summary>
  /// Marks whether an item property may carry an animation.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AnimationBrowsableAttribute : Attribute
  {
    public AnimationBrowsableAttribute(bool browsable)
    {
      Browsable = browsable;
    }

    public bool Browsable { get; }
  }

  public class AnimationForeColorAttribute : Attribute
  {
    public bool Available { get; set; }
  }

  public class AnimationBackColorAttribute : Attribute
  {
    public bool Available { get; set; }
  }
}
