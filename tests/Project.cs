/*
 * Test fixture that loads an EngineeringHost, reads its snap-in through the dynamic and drop
 * interfaces, selects the screen editor view and creates a screen named Start, which Add places
 * items on. The other helpers wrap snap-in queries and turn their untyped ArrayList results into
 * arrays, views, entries and parameters that tests can compare directly.
 */
using System;
using System.Collections;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Dynamics;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.Host;
using Siemens.Welrator.Hmi.Utah.Scripting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.Welrator.Hmi.Utah.Tests
{
  /// <summary>
  /// A project open in the host, with the snap-in loaded and the screen editor's view selected.
  /// </summary>
  internal class Project
  {
    public readonly EngineeringHost Host = new EngineeringHost();
    public readonly IDynamicSnapIn Dynamics;
    public readonly IDrop Drop;
    public readonly IHmiObject Screen;

    public Project()
    {
      Host.Load();
      // Both casts are of the same snap-in object: Dynamics handles listing and creation, and Drop
      // handles drag-and-drop.
      Dynamics = (IDynamicSnapIn)Host.SnapIn;
      Drop = (IDrop)Host.SnapIn;
      Host.SelectView(new ScreenEditorSnapIn());
      Screen = Host.Create(typeof(HmiScreen), "Start");
    }

    public T Add<T>(string name = "Item") where T : ScreenItemBase, new() => Host.AddItem<T>(Screen, name);

    public IHmiObject Create(Type hmiType, string name) => Host.Create(hmiType, name);

    /// <summary>
    /// The dynamics of every category that the snap-in lists for the selection, the primary first.
    /// </summary>
    public ArrayList List(DynamicState state, object primary, params object[] selection)
    {
      // An empty selection is passed as null, so List(state, field) asks about field alone, while
      // List(state, field, field, button) passes a two-element selection along with the primary.
      return Dynamics.GetDynamicObjects(primary, selection.Length == 0 ? null : selection, CategoryType.All, state);
    }

    /// <summary>
    /// The type names of the views of the listed dynamics, in order.
    /// </summary>
    public static string[] Names(ArrayList dynamicObjects) => dynamicObjects.Cast<DynamicObject>().Select(d => d.CompleteAnimationView.GetType().Name).ToArray();

    /// <summary>
    /// Assert.Single fails the test unless exactly one dynamic is listed.
    /// </summary>
    public static AnimationView View(ArrayList dynamicObjects) => ((DynamicObject)Assert.Single(dynamicObjects)).CompleteAnimationView;

    public AnimationView Dynamic(ScreenItemBase item, string dynamicType, string property) => View(Dynamics.GetDynamicObjects(item, dynamicType, new ArrayList { property }));

    public IFunctionListEntry[] Entries(AnimationView view)
    {
      // The view's function list is resolved through the host context to an IFunctionList before
      // its entries are read.
      return ((IFunctionList)view.FunctionList.GetHmiObject(Host.Context)).FunctionListEntryObjects().Cast<IFunctionListEntry>().ToArray();
    }

    public static IParameterInstance[] Parameters(IFunctionListEntry entry) => entry.ParameterInstances2.Cast<IParameterInstance>().ToArray();

    public static string[] Group(string name) => ((ArrayList)AnimationView.AnimationGroups[name]).Cast<string>().ToArray();

    public static Guid Function(IFunctionListEntry entry) => entry.Function.Id;
  }
}
