using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// Binds a tag to a property of a screen item.
  /// </summary>
  [DynamicDescription(DynamicName = "Tag")]
  public class PropertyTag : AnimationView
  {
    protected override CategoryType Category => CategoryType.NativeDynamic;

    protected override bool IsConfigured => !TagValue.IsEmpty;

    /// <summary>
    /// The bound tag, Empty when none is.
    /// </summary>
    public HmiObjectHandle TagValue
    {
      get => hmiDynamic?["TagValue"] as HmiObjectHandle? ?? HmiObjectHandle.Empty;
      set
      {
        Store();
        hmiDynamic["TagValue"] = value;
      }
    }

    public override bool IsEqual(AnimationView animationView) => animationView is PropertyTag other && other.TagValue == TagValue;
  }
}
