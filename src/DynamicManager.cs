using System;
using System.Collections;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  public interface IDynamicManager
  {
    IList GetHmiObjectsForParentAndProperties(IHmiObject parent, ArrayList properties);
    IList GetHmiObjectsForParentTypeAndProperties(IHmiObject parent, string fullAnimationName, ArrayList properties);
  }

  /// <summary>
  /// The object manager of the stored dynamics.
  /// </summary>
  public class DynamicManager : HmiObjectManager, IDynamicManager
  {
    private class Selector : IHmiObjectMemberSelector
    {
      private readonly Predicate<HmiDynamic> predicate;

      public Selector(Predicate<HmiDynamic> predicate)
      {
        this.predicate = predicate;
      }

      public bool IsMember(IHmiObject hmiObject) => hmiObject is HmiDynamic hmiDynamic && predicate(hmiDynamic);
    }

    private HmiDynamic reusableDynamic;

    public DynamicManager(IServiceProvider context) : base(typeof(HmiDynamic), context)
    {
    }

    /// <summary>
    /// A dynamic without parent, stored under the given path.
    /// </summary>
    public IHmiObject CreateHmiObject(string path) => CreateHmiObject(HmiObjectHandle.Empty, path);

    /// <summary>
    /// Takes the parent's dynamics whose category lies in catType.
    /// </summary>
    public IHmiObjectMemberSelector GetSelectorForParentAndCategoryType(HmiObjectHandle parent, CategoryType catType)
    {
      return new Selector(hmiDynamic => hmiDynamic.Parent == parent && hmiDynamic["DynamicType"] is CategoryType category && (category & catType) == category);
    }

    /// <summary>
    /// Takes the parent's dynamics of the given animation that belong to all the given properties.
    /// </summary>
    public IHmiObjectMemberSelector GetSelectorForParentTypeAndProperties(HmiObjectHandle parent, string fullAnimationName, ArrayList properties)
    {
      return new Selector(hmiDynamic => hmiDynamic.Parent == parent && hmiDynamic.HmiSubType == fullAnimationName && HasProperties(hmiDynamic, properties));
    }

    public IList GetHmiObjectsForParentAndProperties(IHmiObject parent, ArrayList properties)
    {
      return Select(new Selector(hmiDynamic => hmiDynamic.Parent == parent.Handle && HasProperties(hmiDynamic, properties)));
    }

    public IList GetHmiObjectsForParentTypeAndProperties(IHmiObject parent, string fullAnimationName, ArrayList properties)
    {
      return Select(GetSelectorForParentTypeAndProperties(parent.Handle, fullAnimationName, properties));
    }

    /// <summary>
    /// The placeholder event script without parent that stands in where a dynamic may not be edited;
    /// made once.
    /// </summary>
    public IHmiObject GetReusableDynamic()
    {
      if (reusableDynamic == null)
      {
        reusableDynamic = (HmiDynamic)CreateHmiObject("Dynamics\\");
        new EventScript().Initialize(reusableDynamic, false);
      }
      return reusableDynamic;
    }

    /// <summary>
    /// The stored dynamics that the selector takes.
    /// </summary>
    public IList Select(IHmiObjectMemberSelector selector) => new ArrayList(Objects.Where(selector.IsMember).ToList());

    private static bool HasProperties(HmiDynamic hmiDynamic, ArrayList properties)
    {
      return properties == null || properties.Cast<string>().All(property => Array.IndexOf(hmiDynamic.ParentProperties, property) >= 0);
    }
  }
}
