using System;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// Describes an animation view, or names the animation groups of a device proxy.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class DynamicDescriptionAttribute : Attribute
  {
    public Type UserControlType { get; set; }
    public string DynamicName { get; set; }
    public string[] AssociatedAnimationGroup { get; set; }
  }
}
