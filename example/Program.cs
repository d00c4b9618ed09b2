/*
 * Runs one end-to-end pass through the dynamics snap-in. It starts the host, takes the drop
 * handler and the snap-in from it, and builds a small project: three plain screens, a popup
 * screen, a tag, and items on the screens. It then performs three drops and one function-key
 * assignment. Finally it prints the dynamics that the snap-in returns for the items. The static
 * host is shared by the helper methods, so it must be set before any of them runs.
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

namespace Siemens.Welrator.Hmi.Utah.Example
{
  /// <summary>
  /// Loads the dynamics snap-in into the host, configures a small project through it and prints the
  /// dynamics read back from the store.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// Set at the start of Main and read by Path, FunctionList and Name to reach the managers and
    /// the service context.
    /// </summary>
    private static EngineeringHost host;

    private static void Main()
    {
      host = new EngineeringHost();
      IDrop drop = (IDrop)host.Load();
      IDynamicSnapIn dynamics = (IDynamicSnapIn)host.SnapIn;
      host.SelectView(new ScreenEditorSnapIn());

      IHmiObject start = host.Create(typeof(HmiScreen), "Start");
      IHmiObject settings = host.Create(typeof(HmiScreen), "Settings");
      IHmiObject alarms = host.Create(typeof(HmiPopupScreen), "Alarms");
      IHmiObject template = host.Create(typeof(HmiScreen), "Template");
      IHmiObject temperature = host.Create(typeof(HmiTag), "Temperature");
      Button button = host.AddItem<Button>(start, "Button_1");
      IOField ioField = host.AddItem<IOField>(start, "IOField_1");
      Softkey templateKey = host.AddItem<Softkey>(template, "F1");
      Softkey screenKey = host.AddItem<Softkey>(start, "F1");
      // The F1 on Start is given two values: a flag and the handle of the F1 on Template. The
      // OnKeyDown query near the end reads the event dynamics of this softkey.
      IPropertyTable screenKeyTable = (IPropertyTable)screenKey.HmiScreenItem;
      screenKeyTable["GlobalAssignment"] = true;
      screenKeyTable["CorrTemplateSoftKeyHandle"] = templateKey.HmiScreenItem.Handle;

      // Interpolation evaluates its parts from left to right. So CanDrop is asked before Drop
      // changes anything, and both calls get their own formatted copy of the dropped object.
      Console.WriteLine($"Drop {temperature.Name} on IOField_1: {drop.CanDrop(FormatterService.Format(temperature), ioField)}, dropped: {drop.Drop(FormatterService.Format(temperature), ioField, false)}");
      Console.WriteLine($"Drop {settings.Name} on Button_1: {drop.CanDrop(FormatterService.Format(settings), button)}, dropped: {drop.Drop(FormatterService.Format(settings), button, false)}");
      // Button_1 already received the Settings drop above, so this drop onto the same button
      // passes true for overwrite.
      Console.WriteLine($"Drop {alarms.Name} on Button_1: {drop.CanDrop(FormatterService.Format(alarms), button)}, dropped with overwrite: {drop.Drop(FormatterService.Format(alarms), button, true)}");
      Console.WriteLine($"Assign the template's F1 to Button_1: {dynamics.AssignFunctionKeyToButton(templateKey, button.HmiScreenItem)}");

      // The template's F1 is listed through its stored screen item. So its dynamics are read after
      // the assignment to Button_1.
      foreach (IHmiObject item in new[] { button.HmiScreenItem, ioField.HmiScreenItem, templateKey.HmiScreenItem })
      {
        Console.WriteLine($"Dynamics of {Path(item)}:");
        foreach (DynamicObject dynamicObject in dynamics.GetDynamicObjects(item))
        {
          Print(dynamicObject.CompleteAnimationView);
        }
      }
      Console.WriteLine("OnKeyDown of F1 on Start (global assignment):");
      // The first argument is the softkey view rather than its stored object. The type name and
      // the event list narrow the result to the OnKeyDown event script.
      ArrayList redirected = dynamics.GetDynamicObjects(screenKey, "EventScript", new ArrayList { "OnKeyDown" });
      // Takes the first entry unchecked, so at least one dynamic must come back.
      Print(((DynamicObject)redirected[0]).CompleteAnimationView);
      host.Unload();
    }

    /// <summary>
    /// Looks the parent up only in the HmiScreen manager. Every item passed here sits on Start or
    /// Template; a parent that this manager does not hold would give null here.
    /// </summary>
    private static string Path(IHmiObject item) => host.Managers[typeof(HmiScreen)].GetHmiObject(item.Parent.Id).Name + "/" + item.Name;

    private static void Print(AnimationView view)
    {
      // Tag views print the name of their bound tag; every other view prints its function list.
      string configuration = view is PropertyTag tag ? Name(tag.TagValue) : FunctionList(view.FunctionList);
      string editing = view.DynamicModifyingEnabledTemporary ? "" : " (editing off)";
      Console.WriteLine($"  {view.DynamicName} of {string.Join(", ", view.hmiDynamic.ParentProperties)}: {configuration}{editing}");
    }

    private static string FunctionList(HmiObjectHandle functionList)
    {
      IFunctionList list = (IFunctionList)functionList.GetHmiObject(host.Context);
      // Each entry prints as Function(parameters), and entries are joined by "; ". A parameter
      // prints the name of the object it refers to, or its native value when that handle is empty.
      // For example, an entry whose function F takes the tag Temperature and the value 5 prints
      // "F(Temperature, 5)".
      return string.Join("; ", list.FunctionListEntryObjects().Cast<IFunctionListEntry>().Select(entry =>
        Name(entry.Function) + "(" + string.Join(", ", entry.ParameterInstances2.Cast<IParameterInstance>().Select(parameter =>
          parameter.HmiObjectValue.IsEmpty ? parameter.NativeValue : Name(parameter.HmiObjectValue))) + ")"));
    }

    private static string Name(HmiObjectHandle handle) => handle.GetHmiObject(host.Context).Name;
  }
}
