using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  public interface IHmiDynamic : IHmiObject
  {
    string HmiSubType { get; }
  }

  /// <summary>
  /// The stored dynamic of a screen item. Besides the properties below it holds DynamicType
  /// (CategoryType), DynamicState ("Enabled"), DynamicModifyingEnabled and HmiFunctionList.
  /// </summary>
  public class HmiDynamic : HmiObject, IHmiDynamic
  {
    /// <summary>
    /// Full name of the animation view type.
    /// </summary>
    public string HmiSubType
    {
      get => this["HmiSubType"] as string;
      set => this["HmiSubType"] = value;
    }

    /// <summary>
    /// The properties or events of the parent that the dynamic belongs to.
    /// </summary>
    public string[] ParentProperties
    {
      get => this["ParentProperties"] as string[] ?? new string[0];
      set => this["ParentProperties"] = value;
    }

    public bool Valid
    {
      get => this["Valid"] as bool? ?? false;
      set => this["Valid"] = value;
    }
  }
}
