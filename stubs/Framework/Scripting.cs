// Stand-in for the engineering framework: function lists, their entries and parameter instances, and
// the system functions, as stored objects in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Scripting
{
  public interface IFunctionList
  {
    int NumberOfFunctionListEntries { get; }
    IList FunctionListEntryObjects();
    /// <summary>
    /// Same functions with the same parameter values, in the same order; null stands for an empty list.
    /// </summary>
    bool CompareFunctionList(IFunctionList functionList);
  }

  public interface IFunctionListEntry
  {
    /// <summary>
    /// Setting it makes the parameter instances of that system function.
    /// </summary>
    HmiObjectHandle Function { get; set; }
    int Position { get; set; }
    IHmiObjectCollection ParameterInstances { get; }
    IList ParameterInstances2 { get; }
  }

  public interface IParameterInstance
  {
    HmiObjectHandle HmiObjectValue { get; set; }
    object NativeValue { get; set; }
  }

  /// <summary>
  /// Where a system function may be configured: item type, subtypes and events.
  /// </summary>
  public interface IActivate
  {
    string ObjectType { get; }
    string SubType { get; }
    string EventType { get; }
  }

  public interface ISystemFunction
  {
    IList Activates { get; }
  }

  public interface ISystemFunctionManager
  {
    IHmiObject GetOrCreateHmiObject(Guid systemFunction);
  }

  public class HmiFunctionList : HmiObject, IFunctionList
  {
    public int NumberOfFunctionListEntries => FunctionListEntryObjects().Count;

    public IList FunctionListEntryObjects() => FunctionListParts.Positioned(this, typeof(HmiFunctionListEntry));

    public bool CompareFunctionList(IFunctionList functionList)
    {
      IList entries = FunctionListEntryObjects();
      IList others = functionList?.FunctionListEntryObjects() ?? new ArrayList();
      if (entries.Count != others.Count)
      {
        return false;
      }
      for (int i = 0; i < entries.Count; i++)
      {
        IFunctionListEntry entry = (IFunctionListEntry)entries[i];
        IFunctionListEntry other = (IFunctionListEntry)others[i];
        IList parameters = entry.ParameterInstances2;
        IList otherParameters = other.ParameterInstances2;
        if (entry.Function != other.Function || parameters.Count != otherParameters.Count)
        {
          return false;
        }
        for (int j = 0; j < parameters.Count; j++)
        {
          IParameterInstance parameter = (IParameterInstance)parameters[j];
          IParameterInstance otherParameter = (IParameterInstance)otherParameters[j];
          if (parameter.HmiObjectValue != otherParameter.HmiObjectValue || !Equals(parameter.NativeValue, otherParameter.NativeValue))
          {
            return false;
          }
        }
      }
      return true;
    }
  }

  public class HmiFunctionListEntry : HmiObject, IFunctionListEntry
  {
    public HmiObjectHandle Function
    {
      get => this["Function"] is HmiObjectHandle function ? function : HmiObjectHandle.Empty;
      set
      {
        this["Function"] = value;
        foreach (HmiObject parameter in ParameterInstances2)
        {
          parameter.Delete();
        }
        HmiSystemFunction systemFunction = value.GetHmiObject(Context) as HmiSystemFunction;
        for (int i = 0; i < (systemFunction?.ParameterCount ?? 0); i++)
        {
          ManagerHost[TypeResolver.ParameterInstance].CreateHmiObject(Handle, string.Empty, new Hashtable { { "Position", i } });
        }
      }
    }

    public int Position
    {
      get => this["Position"] as int? ?? 0;
      set => this["Position"] = value;
    }

    public IHmiObjectCollection ParameterInstances => new HmiObjectCollection(FunctionListParts.Positioned(this, typeof(HmiParameterInstance)));

    public IList ParameterInstances2 => FunctionListParts.Positioned(this, typeof(HmiParameterInstance));
  }

  public class HmiParameterInstance : HmiObject, IParameterInstance
  {
    public HmiObjectHandle HmiObjectValue
    {
      get => this["HmiObjectValue"] is HmiObjectHandle value ? value : HmiObjectHandle.Empty;
      set => this["HmiObjectValue"] = value;
    }

    public object NativeValue
    {
      get => this["NativeValue"];
      set => this["NativeValue"] = value;
    }
  }

  internal static class FunctionListParts
  {
    /// <summary>
    /// The children of the given type, ordered by their Position.
    /// </summary>
    internal static List<IHmiObject> Positioned(HmiObject parent, Type childType)
    {
      return parent.GetReferencingObjects(childType.FullName, null, true).Cast<HmiObject>()
        .OrderBy(child => child["Position"] as int? ?? 0).Cast<IHmiObject>().ToList();
    }
  }

  /// <summary>
  /// A system function of the catalogue; its handle's id is the function's GUID.
  /// </summary>
  public class HmiSystemFunction : HmiObject, ISystemFunction
  {
    public int ParameterCount => this["ParameterCount"] as int? ?? 0;

    public IList Activates => this["Activates"] as IList ?? new ArrayList();
  }

  public class SystemFunctionManager : HmiObjectManager, ISystemFunctionManager
  {
    public SystemFunctionManager(IServiceProvider context) : base(typeof(HmiSystemFunction), context)
    {
    }

    public IHmiObject GetOrCreateHmiObject(Guid systemFunction)
    {
      return GetHmiObject(systemFunction) ?? Create(systemFunction, HmiObjectHandle.Empty, systemFunction.ToString(), null);
    }
  }
}
