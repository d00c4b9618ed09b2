using System;
using System.Reflection;
using System.Xml;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// One animation of the repertory: its view type and where it may be offered.
  /// </summary>
  public class AnimationDescription
  {
    /// <summary>
    /// Reads an Animation element of the repertory file.
    /// </summary>
    public AnimationDescription(XmlElement animation)
    {
      InternalID = animation.GetAttribute("InternalID");
      FullAnimationName = animation.GetAttribute("FullAnimationName");
      Category = (CategoryType)Enum.Parse(typeof(CategoryType), animation.GetAttribute("Category"));
      VisibleInToolbox = bool.Parse(animation.GetAttribute("VisibleInToolbox"));
      SupportedViews = Texts(animation, "SupportedView");
      EssentialProperties = Texts(animation, "EssentialProperty");
      AssemblyType = UtahTypeResolver.Resolve(FullAnimationName);
      CInfo = AssemblyType.GetConstructor(Type.EmptyTypes);
      UserControlType = AssemblyType.GetCustomAttribute<DynamicDescriptionAttribute>().UserControlType;
    }

    public string InternalID { get; }
    public string FullAnimationName { get; }
    public Type AssemblyType { get; }
    public ConstructorInfo CInfo { get; }
    public Type UserControlType { get; }
    public CategoryType Category { get; }
    public bool VisibleInToolbox { get; }
    /// <summary>
    /// Upper-case type names of the snap-ins whose views offer the animation.
    /// </summary>
    public string[] SupportedViews { get; }
    public string[] EssentialProperties { get; }
    public bool AvailableOnActualDevice { get; set; } = true;

    private static string[] Texts(XmlElement animation, string name)
    {
      XmlNodeList nodes = animation.SelectNodes(name);
      string[] texts = new string[nodes.Count];
      for (int i = 0; i < nodes.Count; i++)
      {
        texts[i] = nodes[i].InnerText;
      }
      return texts;
    }
  }
}
