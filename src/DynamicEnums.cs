using System;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// Categories of dynamics; a request for a combination keeps every dynamic whose category lies in it.
  /// </summary>
  [Flags]
  public enum CategoryType
  {
    AnimationObject = 1,
    NativeDynamic = 2,
    Event = 4,
    Trigger = 8,
    All = AnimationObject | NativeDynamic | Event | Trigger
  }

  /// <summary>
  /// Hookt and Unhookt are the names the GUI gives to Enabled and Disabled.
  /// </summary>
  public enum DynamicState
  {
    Disabled,
    Enabled,
    ReadyToConfigure,
    Configured,
    ManuallyCreated,
    NotDefined,
    UndefinedForMultiSelection,
    UnknownState,
    Hookt = Enabled,
    Unhookt = Disabled
  }

  public enum DynamicEvent
  {
    FunctionListChanged,
    TriggerTablechanged
  }
}
