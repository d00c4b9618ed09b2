/*
 * xUnit tests that check how the snap-in handles drops, offers and lists dynamics, filters them by
 * state, merges them across a multi-selection, redirects globally assigned softkeys and reassigns
 * function keys. Each test gets a fresh Project, and the assembly runs tests one at a time. Most
 * tests build dynamics through Drop or CreateNewDynamicInDataBase and read them back through the
 * Project helpers.
 */
using System;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using DataObject = System.Windows.Forms.DataObject;
using IDataObject = System.Windows.Forms.IDataObject;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Dynamics;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.Host;
using Siemens.Welrator.Hmi.Utah.Scripting;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.Tests
{
  /// <summary>
  /// The rules, branches and refusals that the jobs rest on.
  /// </summary>
  public class RuleTests
  {
    /// <summary>
    /// An item whose value may not carry animations.
    /// </summary>
    public class Gauge : ScreenItemBase
    {
      /// <summary>
      /// Because the value is marked as not animation-browsable, a Gauge is offered only
      /// EventScript, and pairing it with a field in a PropertyTag listing gives nothing.
      /// </summary>
      [AnimationBrowsable(false)]
      public object ProcessValue { get; set; }
    }

    /// <summary>
    /// A group that has a value of its own.
    /// </summary>
    public class ValueGroup : Group
    {
      /// <summary>
      /// This group is still offered only EventScript, even with this property and an IOField
      /// child.
      /// </summary>
      public object ProcessValue { get; set; }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so no host state carries over between tests.
    /// </summary>
    private readonly Project project = new Project();

    [Fact]
    public void DropsOfNothingFoldersOtherTypesAndTagsOnButtonsAreRefused()
    {
      IOField field = project.Add<IOField>();
      Button button = project.Add<Button>();
      // There are five refused pairs: an empty data object, a folder, a screen item, a tag dropped
      // on a button, and a plain screen dropped on an IO field.
      var refused = new (IDataObject, IComponent)[]
      {
        (new DataObject(), field),
        (FormatterService.Format(project.Create(typeof(HmiFolder), "Folder")), field),
        (FormatterService.Format(button.HmiScreenItem), field),
        (FormatterService.Format(project.Create(typeof(HmiTag), "Tag")), button),
        (FormatterService.Format(project.Create(typeof(HmiScreen), "Screen")), field),
      };
      foreach (var (source, target) in refused)
      {
        Assert.Equal(DropResult.NotOk, project.Drop.CanDrop(source, target));
        Assert.False(project.Drop.Drop(source, target, true));
      }
      Assert.Empty(project.Host.DynamicManager.Objects);
    }

    [Fact]
    public void DroppedPopupScreenGetsItsSevenParameters()
    {
      Switch item = project.Add<Switch>();
      IHmiObject popup = project.Create(typeof(HmiPopupScreen), "Alarms");

      // The drop puts one entry into the switch's OnClick event script, and that entry calls the
      // popup-screen system function.
      Assert.True(project.Drop.Drop(FormatterService.Format(popup), item, false));

      IFunctionListEntry entry = Assert.Single(project.Entries(project.Dynamic(item, "EventScript", "OnClick")));
      Assert.Equal(new Guid(EngineeringHost.PopupScreen), Project.Function(entry));
      IParameterInstance[] parameters = Project.Parameters(entry);
      Assert.Equal(popup.Handle, parameters[0].HmiObjectValue);
      // The first of the seven parameters holds the popup's handle; the other six are plain values
      // compared in order.
      Assert.Equal(new object[] { 0, 0, -1, 0, 0, 1 }, parameters.Skip(1).Select(p => p.NativeValue));
    }

    [Fact]
    public void ScreenDroppedOnASoftkeyGoesToTheProxysDefaultEvent()
    {
      Softkey key = project.Add<Softkey>();

      Assert.True(project.Drop.Drop(FormatterService.Format(project.Create(typeof(HmiScreen), "Settings")), key, false));

      // A softkey takes the drop on its OnKeyDown event, and the resulting dynamic names only that
      // property as its parent.
      Assert.Equal(new[] { "OnKeyDown" }, project.Dynamic(key, "EventScript", "OnKeyDown").hmiDynamic.ParentProperties);
    }

    [Fact]
    public void AnimationIsOfferedOnlyWhereItsEssentialPropertiesMayBeAnimated()
    {
      // An IO field is offered PropertyTag and then EventScript, while a button, a gauge and a
      // value group get EventScript alone.
      Assert.Equal(new[] { "PropertyTag", "EventScript" }, Project.Names(project.List(DynamicState.Disabled, project.Add<IOField>())));
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.List(DynamicState.Disabled, project.Add<Button>())));
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.List(DynamicState.Disabled, project.Add<Gauge>())));

      ValueGroup group = project.Add<ValueGroup>();
      group.Items.Add(project.Host.AddItem<IOField>(group.HmiScreenItem, "Field"));
      Assert.Equal(new[] { "EventScript" }, Project.Names(project.List(DynamicState.Disabled, group)));
    }

    [Fact]
    public void ConfiguredStateDropsEveryDynamicThatIsNotEnabledTheFirstIncluded()
    {
      IOField field = project.Add<IOField>();
      IHmiObject item = field.HmiScreenItem;
      project.Dynamics.CreateNewDynamicInDataBase(item, "PropertyTag", "ProcessValue");
      EventScript script = (EventScript)project.Dynamics.CreateNewDynamicInDataBase(item, "EventScript", "OnChange");
      // Only the script gets a function entry; the PropertyTag dynamic stays without a tag.
      script.CreateFunctionListEntry().Function = script.GetSystemScript(new Guid(EngineeringHost.ScreenChange));

      // Configured keeps only the script's dynamic and reports its state as Enabled.
      ArrayList configured = project.List(DynamicState.Configured, field);

      Assert.Equal(script.hmiDynamic, Project.View(configured).hmiDynamic);
      Assert.Equal(DynamicState.Enabled, ((DynamicObject)configured[0]).State);
    }

    [Fact]
    public void MultiSelectionListsWhatAllSelectedObjectsShare()
    {
      IOField field = project.Add<IOField>();
      Button button = project.Add<Button>();

      // The field is the primary and also in the selection; with a button beside it, only
      // EventScript is common, and it carries one extra view.
      ArrayList shared = project.List(DynamicState.ReadyToConfigure, field, field, button);

      DynamicObject dynamicObject = (DynamicObject)Assert.Single(shared);
      Assert.IsType<EventScript>(dynamicObject.CompleteAnimationView);
      Assert.IsType<EventScript>(Assert.Single(dynamicObject.AllAnimationViewElements));
    }

    [Fact]
    public void MultiSelectionOfEventScriptsNeedsEqualFunctionLists()
    {
      Button first = project.Add<Button>("First");
      Button second = project.Add<Button>("Second");
      var onClick = new ArrayList { "OnClick" };
      // Each button gets its own screen named Settings, so the two OnClick function lists refer to
      // different objects and no shared dynamic is listed.
      project.Drop.Drop(FormatterService.Format(project.Create(typeof(HmiScreen), "Settings")), first, false);
      project.Drop.Drop(FormatterService.Format(project.Create(typeof(HmiScreen), "Settings")), second, false);
      Assert.Empty(project.Dynamics.GetDynamicObjects(first, new object[] { first, second }, "EventScript", onClick, false));

      IHmiObject alarms = project.Create(typeof(HmiScreen), "Alarms");
      // Once the same Alarms screen has been dropped on both buttons, the lists match and one
      // shared dynamic comes back.
      project.Drop.Drop(FormatterService.Format(alarms), second, true);
      project.Drop.Drop(FormatterService.Format(alarms), first, true);
      DynamicObject shared = (DynamicObject)Assert.Single(project.Dynamics.GetDynamicObjects(first, new object[] { first, second }, "EventScript", onClick, false));
      // The primary's dynamic becomes the complete view, and the other button's dynamic is the
      // single extra element.
      Assert.Equal(project.Dynamic(first, "EventScript", "OnClick").hmiDynamic, shared.CompleteAnimationView.hmiDynamic);
      Assert.Equal(project.Dynamic(second, "EventScript", "OnClick").hmiDynamic, ((AnimationView)Assert.Single(shared.AllAnimationViewElements)).hmiDynamic);
    }

    [Fact]
    public void MultiSelectionOfTagsCarriesAViewForEverySelectedObject()
    {
      IOField first = project.Add<IOField>("First");
      IOField second = project.Add<IOField>("Second");
      var processValue = new ArrayList { "ProcessValue" };
      IHmiObject tag = project.Create(typeof(HmiTag), "Level");
      // Only the second field gets the tag; the shared listing still appears, and its extra view
      // shows that tag.
      project.Drop.Drop(FormatterService.Format(tag), second, false);

      DynamicObject shared = (DynamicObject)Assert.Single(project.Dynamics.GetDynamicObjects(first, new object[] { first, second }, "PropertyTag", processValue, false));
      PropertyTag secondView = (PropertyTag)Assert.Single(shared.AllAnimationViewElements);
      Assert.Equal(tag.Handle, secondView.TagValue);
      ((PropertyTag)shared.CompleteAnimationView).TagValue = tag.Handle;
      Assert.Equal(tag.Handle, ((PropertyTag)project.Dynamic(first, "PropertyTag", "ProcessValue")).TagValue);

      // A button has no PropertyTag, and a gauge's value may not be animated, so pairing either
      // with the field lists nothing.
      Assert.Empty(project.Dynamics.GetDynamicObjects(first, new object[] { first, project.Add<Button>() }, "PropertyTag", processValue, false));
      Assert.Empty(project.Dynamics.GetDynamicObjects(first, new object[] { first, project.Add<Gauge>() }, "PropertyTag", processValue, false));
    }

    [Fact]
    public void GloballyAssignedSoftkeyShowsItsTemplateKeysDynamicWithEditingOff()
    {
      // The template key sits on a separate screen under the same name, F1, as the key below.
      Softkey templateKey = project.Host.AddItem<Softkey>(project.Create(typeof(HmiScreen), "Template"), "F1");
      Softkey key = project.Add<Softkey>("F1");
      IPropertyTable keyTable = (IPropertyTable)key.HmiScreenItem;
      // These two table entries make the key globally assigned and point it at the template key's
      // handle.
      keyTable["GlobalAssignment"] = true;
      keyTable["CorrTemplateSoftKeyHandle"] = templateKey.HmiScreenItem.Handle;
      var onKeyDown = new ArrayList { "OnKeyDown" };

      // While the template key has no dynamic, the key is shown the manager's reusable dynamic,
      // and editing is off.
      AnimationView placeholder = Project.View(project.Dynamics.GetDynamicObjects(key, null, "EventScript", onKeyDown, false));
      Assert.Same(project.Host.DynamicManager.GetReusableDynamic(), placeholder.hmiDynamic);
      Assert.False(placeholder.DynamicModifyingEnabledTemporary);

      project.Drop.Drop(FormatterService.Format(project.Create(typeof(HmiScreen), "Settings")), templateKey, false);
      // Once the template key has a dynamic, the key shows that same dynamic, still not editable,
      // while the template key's own view stays editable.
      AnimationView redirected = Project.View(project.Dynamics.GetDynamicObjects(key, null, "EventScript", onKeyDown, false));
      Assert.Equal(project.Dynamic(templateKey, "EventScript", "OnKeyDown").hmiDynamic, redirected.hmiDynamic);
      Assert.False(redirected.DynamicModifyingEnabledTemporary);
      Assert.True(project.Dynamic(templateKey, "EventScript", "OnKeyDown").DynamicModifyingEnabledTemporary);
    }

    [Fact]
    public void FunctionKeyAlreadyCallingTheButtonIsLeftAsItIs()
    {
      Softkey key = project.Add<Softkey>();
      IHmiObject button = project.Add<Button>("Button").HmiScreenItem;
      IHmiObject other = project.Add<Button>("Other").HmiScreenItem;
      project.Dynamics.AssignFunctionKeyToButton(key, button);
      HmiDynamic keyDown = project.Dynamic(key, "EventScript", "OnKeyDown").hmiDynamic;

      // Assigning the same button again keeps the very same dynamic instance.
      project.Dynamics.AssignFunctionKeyToButton(key, button);
      Assert.Same(keyDown, project.Dynamic(key, "EventScript", "OnKeyDown").hmiDynamic);

      // Assigning another button replaces it with a new dynamic whose single entry takes only that
      // button's handle.
      project.Dynamics.AssignFunctionKeyToButton(key, other);
      AnimationView reassigned = project.Dynamic(key, "EventScript", "OnKeyDown");
      Assert.NotSame(keyDown, reassigned.hmiDynamic);
      Assert.Equal(other.Handle, Assert.Single(Project.Parameters(Assert.Single(project.Entries(reassigned)))).HmiObjectValue);
    }
  }
}
