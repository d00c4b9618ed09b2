/*
 * Runs the dynamics snap-in end to end through a Project fixture that owns an EngineeringHost with
 * the snap-in already attached. Each test builds screen items, tags and screens in the in-memory
 * project. It then calls the snap-in through project.Drop or project.Dynamics. Finally it checks
 * the stored dynamics, their function list entries and the notifications raised through the host's
 * DynamicChanged service. The host's framework events (view selection, device type change) drive
 * the snap-in from outside. The registered system functions and device proxies decide what may be
 * configured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Dynamics;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.Host;
using Siemens.Welrator.Hmi.Utah.Scripting;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.Tests
{
  /// <summary>
  /// One test for each job of the snap-in, called as the framework and the other parts of the program call it.
  /// </summary>
  public class JobTests
  {
    /// <summary>
    /// xUnit builds a new JobTests instance for every test, so each test starts with its own
    /// project and host, and handlers attached in one test never see another test's events.
    /// </summary>
    private readonly Project project = new Project();

    [Fact]
    public void LoadRegistersAndHooksAndUnloadUnhooksOnce()
    {
      EngineeringHost host = project.Host;
      int changes = 0;
      host.DynamicChanged.DynamicChanged += (sender, e) => changes++;
      // A stored dynamic under the screen, whose property writes show whether the snap-in still
      // reports changes.
      IPropertyTable dynamic = (IPropertyTable)host.DynamicManager.CreateHmiObject(project.Screen.Handle, "");

      // Attaching registered the loaded snap-in as the one responsible for HmiDynamic.
      Assert.Same(host.SnapIn, host.SnapIns[typeof(HmiDynamic)]);
      // One handler on each framework event means the events were hooked exactly once during
      // Attach.
      Assert.Equal(1, host.Events["ViewSelectedEvent"].Targets.Count);
      Assert.Equal(1, host.Events["DeviceTypeChanged"].Targets.Count);
      // One property write gives exactly one DynamicChanged notification.
      dynamic["Triggers"] = 1;
      Assert.Equal(1, changes);

      // Unloading twice must not throw, and it leaves both framework events without handlers.
      host.Unload();
      host.Unload();
      Assert.Equal(0, host.Events["ViewSelectedEvent"].Targets.Count);
      Assert.Equal(0, host.Events["DeviceTypeChanged"].Targets.Count);
      // After unloading, the write is no longer reported, so the count stays at the single change
      // from before.
      dynamic["Triggers"] = 2;
      Assert.Equal(1, changes);
    }

    [Fact]
    public void DroppedTagIsBoundToTheDefaultProperty()
    {
      IOField field = project.Add<IOField>();
      IHmiObject tag = project.Create(typeof(HmiTag), "Temperature");
      IHmiObject pressure = project.Create(typeof(HmiTag), "Pressure");
      var categories = new List<string>();
      // Collects every request to switch the property sheet category, so the test can check that
      // one drop asks exactly once.
      project.Host.DynamicChanged.RequestToChangePropertySheetCategory += (sender, e) => categories.Add(e.Category);

      // With no binding yet, a tag over an IO field needs configuring; Drop then binds it to
      // ProcessValue and asks for the General category once.
      Assert.Equal(DropResult.NeedToConfigure, project.Drop.CanDrop(FormatterService.Format(tag), field));
      Assert.True(project.Drop.Drop(FormatterService.Format(tag), field, false));
      PropertyTag bound = (PropertyTag)project.Dynamic(field, "PropertyTag", "ProcessValue");
      Assert.Equal(tag.Handle, bound.TagValue);
      Assert.Equal(new[] { "General" }, categories);

      // This uses the handle overload with no data object; the field is already bound, so the
      // answer is NeedOverwrite.
      Assert.Equal(DropResult.NeedOverwrite, project.Drop.CanDrop(pressure.Handle, null, field));
      // Without overwrite the drop is refused and Temperature stays bound; with overwrite the
      // handle overload rebinds ProcessValue to Pressure.
      Assert.False(project.Drop.Drop(FormatterService.Format(pressure), field, false));
      Assert.Equal(tag.Handle, ((PropertyTag)project.Dynamic(field, "PropertyTag", "ProcessValue")).TagValue);
      Assert.True(project.Drop.Drop(pressure.Handle, null, field, true));
      Assert.Equal(pressure.Handle, ((PropertyTag)project.Dynamic(field, "PropertyTag", "ProcessValue")).TagValue);
    }

    [Fact]
    public void DroppedScreenIsCalledByTheDefaultEvent()
    {
      Button button = project.Add<Button>();
      IHmiObject settings = project.Create(typeof(HmiScreen), "Settings");
      IHmiObject alarms = project.Create(typeof(HmiScreen), "Alarms");

      // Unlike a tag on an IO field, a screen on a button is Ok at once: the drop creates an
      // EventScript on OnClick whose single entry calls the screen change.
      Assert.Equal(DropResult.Ok, project.Drop.CanDrop(FormatterService.Format(settings), button));
      Assert.True(project.Drop.Drop(FormatterService.Format(settings), button, false));
      EventScript script = (EventScript)project.Dynamic(button, "EventScript", "OnClick");
      AssertScreenChange(script, settings);
      // A script made by a drop stays editable, unlike the key scripts in
      // FunctionKeyIsAssignedToAButtonAndCleared.
      Assert.True(script.DynamicModifyingEnabled);

      // A second screen needs overwrite: CreateDynamicWithEventScript refuses it while its third
      // argument is false and replaces Settings with Alarms once that argument is true.
      Assert.Equal(DropResult.NeedOverwrite, project.Drop.CanDrop(FormatterService.Format(alarms), button));
      Assert.False(project.Dynamics.CreateDynamicWithEventScript(FormatterService.Format(alarms), button, false, true));
      AssertScreenChange(project.Dynamic(button, "EventScript", "OnClick"), settings);
      Assert.True(project.Dynamics.CreateDynamicWithEventScript(FormatterService.Format(alarms), button, true, true));
      AssertScreenChange(project.Dynamic(button, "EventScript", "OnClick"), alarms);
    }

    private void AssertScreenChange(AnimationView script, IHmiObject screen)
    {
      // Expects exactly one entry calling the screen change, with the two parameters the host
      // registers for it: the screen's handle first, then a native 0.
      IFunctionListEntry entry = Assert.Single(project.Entries(script));
      Assert.Equal(new Guid(EngineeringHost.ScreenChange), Project.Function(entry));
      IParameterInstance[] parameters = Project.Parameters(entry);
      Assert.Equal(2, parameters.Length);
      Assert.Equal(screen.Handle, parameters[0].HmiObjectValue);
      Assert.Equal(0, parameters[1].NativeValue);
    }

    [Fact]
    public void DynamicsOfAnObjectAreListedByCategoryAndProperty()
    {
      Softkey key = project.Add<Softkey>();
      IHmiObject item = key.HmiScreenItem;
      // A new key has no event function list yet.
      Assert.True(project.Dynamics.IsEventFunctionListEmpty(item));
      // AssignFunctionKeyToButton gives the key two EventScripts, for OnKeyDown and OnKeyUp; the
      // PropertyTag on Text adds a third dynamic of another category.
      project.Dynamics.AssignFunctionKeyToButton(key, project.Add<Button>().HmiScreenItem);
      ((PropertyTag)project.Dynamics.CreateNewDynamic(item, "PropertyTag", "Text")).TagValue = project.Create(typeof(HmiTag), "T").Handle;

      // All dynamics of the item come back with both event scripts ahead of the property tag, each
      // carrying the category of its kind.
      Assert.Equal(new[] { "EventScript", "EventScript", "PropertyTag" }, Project.Names(project.Dynamics.GetDynamicObjects(item)));
      Assert.Equal(new[] { CategoryType.Event, CategoryType.Event, CategoryType.NativeDynamic }, project.Dynamics.GetDynamicObjects(item).Cast<IDynamicObject>().Select(d => d.Category).ToArray());
      Assert.Equal(new[] { "EventScript", "EventScript" }, Project.Names(project.Dynamics.GetDynamicObjects(item, CategoryType.Event)));
      Assert.Equal(new[] { "PropertyTag" }, Project.Names(project.Dynamics.GetDynamicObjects(item, CategoryType.NativeDynamic)));
      // A property filter keeps only the script whose event is OnKeyUp.
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.Dynamics.GetDynamicObjects(item, new ArrayList { "OnKeyUp" })));
      // The overload taking the view selects by description id as well as by property: the key has
      // an EventScript for OnKeyUp but no PropertyTag for it.
      Assert.IsType<EventScript>(Project.View(project.Dynamics.GetDynamicObjects(key, "EventScript", new ArrayList { "OnKeyUp" })));
      Assert.Empty(project.Dynamics.GetDynamicObjects(key, "PropertyTag", new ArrayList { "OnKeyUp" }));
      // Once the key scripts hold entries, the event function list is no longer empty.
      Assert.False(project.Dynamics.IsEventFunctionListEmpty(item));
    }

    [Fact]
    public void SelectionListsConfiguredAndConfigurableDynamicsInSortingOrder()
    {
      IOField field = project.Add<IOField>();

      // Disabled lists what may be offered: both kinds are listed, PropertyTag before EventScript,
      // and neither has a stored dynamic behind it yet.
      ArrayList offered = project.List(DynamicState.Disabled, field);
      Assert.Equal(new[] { "PropertyTag", "EventScript" }, Project.Names(offered));
      Assert.All(offered.Cast<DynamicObject>(), d => Assert.Null(d.CompleteAnimationView.hmiDynamic));

      project.Drop.Drop(FormatterService.Format(project.Create(typeof(HmiTag), "Level")), field, false);
      // After a tag drop the PropertyTag is stored and listed as Enabled, and it keeps its place
      // ahead of EventScript.
      ArrayList listed = project.List(DynamicState.Disabled, field);
      Assert.Equal(new[] { "PropertyTag", "EventScript" }, Project.Names(listed));
      Assert.Equal(DynamicState.Enabled, ((DynamicObject)listed[0]).State);
      // ReadyToConfigure leaves out the PropertyTag that is already configured.
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.List(DynamicState.ReadyToConfigure, field)));
    }

    [Fact]
    public void DynamicOfATypeForAPropertyIsFoundOrCreated()
    {
      IOField field = project.Add<IOField>();
      var property = new ArrayList { "ProcessValue" };
      // Without the create flag, a missing dynamic gives an empty result.
      Assert.Empty(project.Dynamics.GetDynamicObjects(field, null, "PropertyTag", property, false));

      // With the flag, a view comes back with no stored dynamic yet; the dynamic is stored only
      // once TagValue is set.
      PropertyTag created = (PropertyTag)Project.View(project.Dynamics.GetDynamicObjects(field, null, "PropertyTag", property, true));
      Assert.Null(created.hmiDynamic);
      IHmiObject tag = project.Create(typeof(HmiTag), "Speed");
      created.TagValue = tag.Handle;

      // A lookup without the flag now finds that same stored dynamic, bound to ProcessValue.
      PropertyTag found = (PropertyTag)Project.View(project.Dynamics.GetDynamicObjects(field, null, "PropertyTag", property, false));
      Assert.Same(created.hmiDynamic, found.hmiDynamic);
      Assert.Equal(tag.Handle, found.TagValue);
      Assert.Equal(new[] { "ProcessValue" }, found.hmiDynamic.ParentProperties);
    }

    [Fact]
    public void NewDynamicsAreCreatedByIdForAPropertyAndInTheDatabase()
    {
      IOField field = project.Add<IOField>();
      IHmiObject item = field.HmiScreenItem;

      // Created by id alone, the dynamic is stored at once under the item; a second EventScript by
      // id alone gives null.
      IDynamicObject byId = project.Dynamics.CreateNewDynamic(item, "EventScript");
      Assert.Equal(item.Handle, byId.CompleteAnimationView.hmiDynamic.Parent);
      Assert.Null(project.Dynamics.CreateNewDynamic(item, "EventScript"));

      // The one for OnChange is not stored on creation, as the single listed dynamic shows; adding
      // a function list entry stores it with OnChange as its parent property.
      EventScript forProperty = (EventScript)project.Dynamics.CreateNewDynamic(item, "EventScript", "OnChange");
      Assert.Single(project.Dynamics.GetDynamicObjects(item));
      forProperty.CreateFunctionListEntry();
      Assert.Equal(new[] { "OnChange" }, forProperty.hmiDynamic.ParentProperties);

      // CreateNewDynamicInDataBase stores at once, which brings the item to three dynamics.
      AnimationView inDatabase = (AnimationView)project.Dynamics.CreateNewDynamicInDataBase(item, "PropertyTag", "ProcessValue");
      Assert.Equal(new[] { "ProcessValue" }, inDatabase.hmiDynamic.ParentProperties);
      Assert.Equal(3, project.Dynamics.GetDynamicObjects(item).Count);

      // With no parent the dynamic is stored under the empty handle, and both overloads find it
      // when asked for a null object.
      AnimationView withoutParent = (AnimationView)project.Dynamics.CreateNewDynamicInDataBase(null, "PropertyTag", "ProcessValue");
      Assert.Equal(HmiObjectHandle.Empty, withoutParent.hmiDynamic.Parent);
      Assert.Same(withoutParent.hmiDynamic, Project.View(project.Dynamics.GetDynamicObjects((IHmiObject)null, CategoryType.NativeDynamic)).hmiDynamic);
      Assert.Same(withoutParent.hmiDynamic, Project.View(project.Dynamics.GetDynamicObjects(null, (IHmiObject)null, CategoryType.NativeDynamic, DynamicState.Enabled)).hmiDynamic);

      IDynamicObject changed = null;
      project.Host.DynamicChanged.DynamicChanged += (sender, e) => changed = e.DynamicObject;
      // With the trailing true, a second PropertyTag for ProcessValue gives null but still reports
      // a PropertyTag through DynamicChanged; for Format, which has none yet, a new one is made.
      Assert.Null(project.Dynamics.CreateNewDynamic(item, "PropertyTag", "ProcessValue", true));
      Assert.Equal("PropertyTag", changed.AnimationDescriptionID);
      Assert.NotNull(project.Dynamics.CreateNewDynamic(item, "PropertyTag", "Format", true));
    }

    [Fact]
    public void FunctionKeyIsAssignedToAButtonAndCleared()
    {
      Softkey key = project.Add<Softkey>();
      IHmiObject button = project.Add<Button>().HmiScreenItem;
      var listChanges = new List<int>();
      project.Host.DynamicChanged.DynamicEventListChanged += (sender, e) => listChanges.Add(e.DynamicEvent);

      // Each key event gets one entry calling the matching button function with the button's
      // handle as its only parameter, and the scripts are locked against editing.
      Assert.True(project.Dynamics.AssignFunctionKeyToButton(key, button));
      foreach (var (keyEvent, function) in new[] { ("OnKeyDown", EngineeringHost.ButtonKeyDown), ("OnKeyUp", EngineeringHost.ButtonKeyUp) })
      {
        AnimationView script = project.Dynamic(key, "EventScript", keyEvent);
        IFunctionListEntry entry = Assert.Single(project.Entries(script));
        Assert.Equal(new Guid(function), Project.Function(entry));
        Assert.Equal(button.Handle, Assert.Single(Project.Parameters(entry)).HmiObjectValue);
        Assert.False(script.DynamicModifyingEnabled);
      }
      // The assignment reports two function list changes, one per key event.
      Assert.Equal(new[] { (int)DynamicEvent.FunctionListChanged, (int)DynamicEvent.FunctionListChanged }, listChanges);

      // Assigning null removes all of the key's dynamics and reports a trigger table change
      // instead.
      Assert.True(project.Dynamics.AssignFunctionKeyToButton(key, null));
      Assert.Empty(project.Dynamics.GetDynamicObjects(key.HmiScreenItem));
      Assert.Equal((int)DynamicEvent.TriggerTablechanged, listChanges[2]);
    }

    /// <summary>
    /// Expected results follow the activates the host registers for the screen change. Button is
    /// among the subtypes given with OnClick, and Softkey comes with OnKeyDown and OnKeyUp. A group
    /// without a subtype passes, and case does not matter. An unlisted subtype, event or object
    /// type fails, and so does an empty group.
    /// </summary>
    [Theory]
    [InlineData("ScreenItem.Button", "OnClick", true)]
    [InlineData("ScreenItem", "OnKeyUp", true)]
    [InlineData("screenitem.softkey", "onkeydown", true)]
    [InlineData("ScreenItem.IOField", "OnClick", false)]
    [InlineData("ScreenItem.Button", "OnKeyDown", false)]
    [InlineData("Screen.Button", "OnClick", false)]
    [InlineData("", "OnClick", false)]
    public void EventMayCarryTheScreenChangeWhereItsActivatesSaySo(string scriptEventGroup, string eventName, bool valid)
    {
      Assert.Equal(valid, project.Dynamics.IsEventValidOnFunctionKey(scriptEventGroup, eventName));
    }

    [Fact]
    public void DeletedDynamicObjectsAreGoneFromTheStore()
    {
      IOField field = project.Add<IOField>();
      IHmiObject item = field.HmiScreenItem;
      IAnimationView tag = project.Dynamics.CreateNewDynamicInDataBase(item, "PropertyTag", "ProcessValue");
      IAnimationView script = project.Dynamics.CreateNewDynamicInDataBase(item, "EventScript", "OnChange");
      IAnimationView other = project.Dynamics.CreateNewDynamicInDataBase(project.Add<IOField>().HmiScreenItem, "EventScript", "OnChange");

      // Deleting one view and then a list of views empties the item, while the same kind of
      // dynamic on another field stays among the manager's objects.
      project.Dynamics.DeleteDynamicObject(item, tag);
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.Dynamics.GetDynamicObjects(item)));
      project.Dynamics.DeleteDynamicObject(item, new ArrayList { script });
      Assert.Empty(project.Dynamics.GetDynamicObjects(item));
      Assert.Contains(((AnimationView)other).hmiDynamic, project.Host.DynamicManager.Objects);
    }

    [Fact]
    public void DeviceTypeChangeAdjustsAvailabilityAndGroups()
    {
      IOField field = project.Add<IOField>();
      // On a key panel the host has no PropertyTag proxy, so only EventScript is offered.
      project.Host.ChangeDeviceType(typeof(KeyPanel));

      Assert.Equal(new[] { "EventScript" }, Project.Names(project.List(DynamicState.Disabled, field)));
      // Events and Tags match the AssociatedAnimationGroup named on the two device proxies, which
      // leaves Miscellaneous empty.
      Assert.Equal(new[] { typeof(EventScript).FullName }, Project.Group("Events"));
      Assert.Equal(new[] { typeof(PropertyTag).FullName }, Project.Group("Tags"));
      Assert.Empty(Project.Group("Miscellaneous"));

      // Back on a comfort panel, both kinds are offered again.
      project.Host.ChangeDeviceType(typeof(ComfortPanel));
      Assert.Equal(new[] { "PropertyTag", "EventScript" }, Project.Names(project.List(DynamicState.Disabled, field)));
    }

    [Fact]
    public void TriggerChangesAreBroadcastAndTheSelectedViewDecidesWhatIsOffered()
    {
      IOField field = project.Add<IOField>();
      var changes = new List<IDynamicObject>();
      project.Host.DynamicChanged.DynamicChanged += (sender, e) => changes.Add(e.DynamicObject);
      HmiDynamic dynamic = ((AnimationView)project.Dynamics.CreateNewDynamicInDataBase(field.HmiScreenItem, "EventScript", "OnChange")).hmiDynamic;

      // The three trigger writes give two DynamicChanged notifications, neither of which names a
      // dynamic object.
      dynamic["TriggerHmiObject"] = project.Create(typeof(HmiTag), "Trigger").Handle;
      dynamic["HmiObjectHandlesInTriggerTable"] = new ArrayList();
      dynamic["DynamicState"] = "Enabled";
      Assert.Equal(new IDynamicObject[] { null, null }, changes);

      // A view of any other snap-in offers nothing; a screen editor view offers both kinds again.
      project.Host.SelectView(new object());
      Assert.Empty(project.List(DynamicState.Disabled, field));
      project.Host.SelectView(new ScreenEditorSnapIn());
      Assert.Equal(2, project.List(DynamicState.Disabled, field).Count);
    }
  }
}
