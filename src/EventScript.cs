/*
 * Configures the function list that an event of a screen item runs. The list is a separate stored
 * object whose handle the dynamic keeps under HmiFunctionList. Entries are created as its
 * children. The dynamic counts as configured once that list holds at least one entry.
 */
using System;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Scripting;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// The function list that an event of a screen item runs.
  /// </summary>
  [DynamicDescription(DynamicName = "Event script")]
  public class EventScript : AnimationView
  {
    protected override CategoryType Category => CategoryType.Event;

    protected override bool IsConfigured => GetNrOfFunctionListEntries() > 0;

    /// <summary>
    /// Resolved anew on every read from the handle held by the dynamic. The cast gives null when
    /// the object is absent or is not a function list.
    /// </summary>
    private IFunctionList List => FunctionList.GetHmiObject(hmiDynamic?.Context) as IFunctionList;

    /// <summary>
    /// Adds an entry; the dynamic gets its function list on first use.
    /// </summary>
    public IFunctionListEntry CreateFunctionListEntry()
    {
      // Makes sure a dynamic is bound before it is written to. A view made for a parent stores its
      // dynamic here on first use.
      Store();
      if (List == null)
      {
        // The list is created as a child of the dynamic, and its handle is stored back. The
        // FunctionList property then finds it for the entry created next.
        hmiDynamic["HmiFunctionList"] = ManagerHost[TypeResolver.FunctionList].CreateHmiObject(hmiDynamic.Handle, string.Empty).Handle;
      }
      return ManagerHost[TypeResolver.FunctionListEntry].CreateHmiObject(FunctionList, string.Empty) as IFunctionListEntry;
    }

    public HmiObjectHandle GetSystemScript(Guid systemFunction)
    {
      return ((ISystemFunctionManager)ManagerHost[TypeResolver.SystemFunction]).GetOrCreateHmiObject(systemFunction).Handle;
    }

    public void DeleteAllFunctionListEntries()
    {
      if (List != null)
      {
        foreach (HmiObject entry in List.FunctionListEntryObjects())
        {
          entry.Delete();
        }
      }
    }

    public void SetDynamicConfigurationTerminated()
    {
      hmiDynamic.Valid = true;
    }

    /// <summary>
    /// Zero when there is no list, which keeps IsConfigured false.
    /// </summary>
    public int GetNrOfFunctionListEntries() => List?.NumberOfFunctionListEntries ?? 0;

    public override bool IsEqual(AnimationView animationView)
    {
      EventScript other = animationView as EventScript;
      // When this view has no list, it equals another view that also has none. It also equals one
      // whose list compares equal to null. When this view has a list, that list is compared with
      // the other view's list, which may be null.
      return other != null && (List != null ? List.CompareFunctionList(other.List) : other.List == null || other.List.CompareFunctionList(null));
    }
  }
}
