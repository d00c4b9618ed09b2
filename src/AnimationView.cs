using System.Collections;
using System.Reflection;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// Configures one dynamic of a screen item. A view made for a parent without a stored dynamic is
  /// stored when it is first configured.
  /// </summary>
  public abstract class AnimationView : IAnimationView
  {
    public HmiDynamic hmiDynamic;
    public ArrayList allAnimationViewElementsForTest;

    /// <summary>
    /// The animation groups of the repertory, for the tooltips.
    /// </summary>
    public static Hashtable AnimationGroups;

    private DynamicManager dynamicManager;
    private HmiObjectHandle parent;
    private string fullName;
    private string[] parentProperties;
    private string dynamicName;

    protected abstract CategoryType Category { get; }

    /// <summary>
    /// True when the dynamic has what it animates with.
    /// </summary>
    protected abstract bool IsConfigured { get; }

    protected IManagerHost ManagerHost => hmiDynamic != null ? hmiDynamic.ManagerHost : dynamicManager.ManagerHost;

    /// <summary>
    /// Binds a stored dynamic. A dynamic just created (not read from the store) gets the view's
    /// animation name and category, enabled.
    /// </summary>
    public void Initialize(HmiDynamic hmiDynamic, bool readFromStore)
    {
      this.hmiDynamic = hmiDynamic;
      if (hmiDynamic != null && !readFromStore)
      {
        hmiDynamic.HmiSubType = GetType().FullName;
        hmiDynamic["DynamicType"] = Category;
        hmiDynamic["DynamicState"] = "Enabled";
      }
    }

    /// <summary>
    /// Makes the view for a parent and its properties; a dynamic already bound stays bound.
    /// </summary>
    public void Initialize(DynamicManager dynamicManager, HmiObjectHandle parent, string fullName, string[] properties = null)
    {
      this.dynamicManager = dynamicManager;
      this.parent = parent;
      this.fullName = fullName;
      this.parentProperties = properties;
    }

    public string DynamicName
    {
      get => dynamicName ?? GetType().GetCustomAttribute<DynamicDescriptionAttribute>().DynamicName;
      set => dynamicName = value;
    }

    public bool DynamicStateAsBool => "Enabled" == hmiDynamic?["DynamicState"] as string;

    /// <summary>
    /// Whether the editor may change the dynamic; stored with it.
    /// </summary>
    public bool DynamicModifyingEnabled
    {
      get => hmiDynamic?["DynamicModifyingEnabled"] as bool? ?? false;
      set
      {
        Store();
        hmiDynamic["DynamicModifyingEnabled"] = value;
      }
    }

    /// <summary>
    /// Whether the editor may change the dynamic in this session.
    /// </summary>
    public bool DynamicModifyingEnabledTemporary { get; set; } = true;

    public HmiObjectHandle FunctionList => hmiDynamic?["HmiFunctionList"] as HmiObjectHandle? ?? HmiObjectHandle.Empty;

    public bool IsAnimationProjected(bool dynamicState) => dynamicState && IsConfigured;

    /// <summary>
    /// Same animation, configured alike.
    /// </summary>
    public abstract bool IsEqual(AnimationView animationView);

    /// <summary>
    /// Stores the dynamic of a view made for a parent, on its first configuration.
    /// </summary>
    protected void Store()
    {
      if (hmiDynamic == null)
      {
        HmiDynamic stored = (HmiDynamic)dynamicManager.CreateHmiObject(parent, fullName);
        stored.ParentProperties = parentProperties;
        Initialize(stored, false);
      }
    }
  }
}
