using System;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// A dynamic as the snap-in hands it out: its description and the view that configures it.
  /// </summary>
  public interface IDynamicObject : IDisposable
  {
    CategoryType Category { get; }
    string Name { get; }
    string InternalName { get; }
    Type InstanceType { get; }
    IAnimationView AnimationViewElement { get; }
    AnimationView CompleteAnimationView { get; }
    string AnimationDescriptionID { get; }
  }
}
