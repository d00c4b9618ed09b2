using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.Framework.ResourceTypes;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.Scripting;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  [UtahSnapIn]
  [UtahLocal]
  public class DynamicSnapIn
    : SnapInBase, IDynamicSnapIn, IDrop
  {
    #region Fields
    /// <summary>
    /// Fetched lazily by LoadGlobalSelectionService; DetermineSelectedObject reads its
    /// PrimarySelection to find the object whose device decides the animation repertory, and
    /// Cleanup unhooks it and sets it to null.
    /// </summary>
    protected IGlobalSelectionService globalSelectionService;
    /// <summary>
    /// Filled from IConfiguration.BaseDirectory in LoadAnimationRepertory and handed to the
    /// AnimationRepertory constructor; it keeps its empty value until the repertory is first read.
    /// </summary>
    protected string baseDirectoryUTAH = "";
    /// <summary>
    /// Property names that GetDynamicAvailabilityStateForActiveX looks for; an ActiveX container
    /// offering either of them is treated as able to animate colours.
    /// </summary>
    private const string stringBackColor = "BackColor";
    private const string stringForeColor = "ForeColor";
    /// <summary>
    /// Cached manager of stored dynamics. LoadDynamicManager() fills it from this snap-in's
    /// ManagerHost, while LoadDynamicManager(IHmiObject) swaps it for the manager of the selected
    /// object's context whenever the selected handle changes, so most methods call one of those
    /// loaders before they read this field.
    /// </summary>
    protected DynamicManager dynamicManager;
    /// <summary>
    /// Full type name of the snap-in behind the last selected view, written by OnViewSelectedEvent;
    /// GetDynamicAvailabilityState uppercases it and matches it against each description's
    /// SupportedViews, so an empty value supports no animation.
    /// </summary>
    protected string lastSnapInSelected = "";
    /// <summary>
    /// Handle of the object whose context last supplied dynamicManager;
    /// LoadDynamicManager(IHmiObject) compares against it to skip a repeated service lookup for the
    /// same object.
    /// </summary>
    private HmiObjectHandle lastSelectedObject;
    /// <summary>
    /// Backing field of the AnimationRepertory property; it stays null until the first read and is
    /// replaced whenever the device type changes.
    /// </summary>
    protected AnimationRepertory animationRepertory;
    /// <summary>
    /// dynamicChangedService and iDynamicChangedService are one service object seen through two
    /// types, both set in LoadDynamicChangedService; the class form raises FireDynamicChanged and
    /// property-sheet requests, the interface form raises FireDynamicEventListChanged.
    /// </summary>
    protected DynamicChangedService dynamicChangedService;
    protected IDynamicChangedService iDynamicChangedService;
    protected Hashtable objectTypeDependentAnimationInfoHt = new Hashtable();
    /// <summary>
    /// Prefixed with a dot and followed by "HmiDynamic" it gives ".Dynamics.HmiDynamic", the name
    /// resolved both for the type registration and for the ManagerHost lookup of the dynamic
    /// manager.
    /// </summary>
    private const string prefixText = "Dynamics.";
    /// <summary>
    /// Set at the end of Cleanup so that a second call returns at once instead of unhooking
    /// handlers from services that are already null.
    /// </summary>
    private bool isCleanedUp = false;

    /// <summary>
    /// Result of GetDynamicAvailabilityState: only Enable lets an animation into the lists;
    /// Invisible means the current view is not among its supported views, Disable that the object
    /// lacks a needed property, and Unknown that the description or the property descriptors could
    /// not be found.
    /// </summary>
    private enum DynamicAvailabilityState
    {
      Disable,
      Enable,
      Invisible,
      Unknown
    }

    /// <summary>
    /// Type names in the order read from DynamicsSorting.Xml; filled once by the DynamicSortingList
    /// property and dropped by Cleanup.
    /// </summary>
    private ArrayList dynamicSortingList;

    /// <summary>
    /// String form of the device proxy type for which the repertory was last adjusted; starting
    /// empty guarantees that the first adjustment always runs, and an unchanged value skips the
    /// costly rebuild.
    /// </summary>
    private string lastDeviceTypeString = string.Empty;

    /// <summary>
    /// Outcome of DetermineDynamicWithDefaultProperty and DetermineDynamicWithDefaultEventScript:
    /// canDrop starts as NotOk, and the view and dynamic object are filled only when an existing or
    /// freshly created dynamic was found.
    /// </summary>
    private class DragAndDropData
    {
      public AnimationView animationView;
      public DynamicObject dynamicObject;

      public DropResult canDrop = DropResult.NotOk;
    }

    private class AnimationInfo
    {
      public string[] supportedSnapIns;
      public bool availableForGroup;

      public AnimationInfo(string[] supportedSnapIns, bool availableForGroup)
      {
        this.supportedSnapIns = supportedSnapIns;
        this.availableForGroup = availableForGroup;
      }
    }

    /// <summary>
    /// Pairs a secondary selected object with its first EventScript dynamic for the requested
    /// event, or with null when it has none, so that GetObjectsTypeEvent can compare function lists
    /// and later fill the gaps.
    /// </summary>
    private class DynamicObjectData
    {
      public DynamicObject dynamicObject;
      public IHmiObject hmiObject;

      public DynamicObjectData(IHmiObject hmiObject, DynamicObject dynamicObject)
      {
        this.hmiObject = hmiObject;
        this.dynamicObject = dynamicObject;
      }
    }
    #endregion

    #region Constructor

    public DynamicSnapIn()
    {
    }
    #endregion

    #region IQuitable Members
    /// <summary>
    /// Releases everything DoHookEvents attached and drops the cached services; DoPreDetach calls
    /// it when canCloseQuery is false, and the isCleanedUp flag makes repeated calls harmless.
    /// </summary>
    public void Cleanup()
    {
      // let's make sure that this can run more than once
      if (this.isCleanedUp)
      {
        return;
      }
      this.globalSelectionService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
      // LoadDynamicManager assigns only when the field is null, so this guarantees an instance to
      // unhook from without replacing a manager that is already cached.
      this.LoadDynamicManager();
      this.dynamicManager.ObjectChangedEvent -= new ObjectChangedEventHandler(this.OnObjectChangedEvent);
      // Fetched with the same arguments as in DoHookEvents; when the event could not be found
      // there, nothing was attached and nothing is removed.
      IEvent iEvent = base.EventManager.GetEvent("ViewSelectedEvent", true, EventPromoteFlags.IgnoreHidden);
      if (iEvent != null)
      {
        iEvent.Targets -= new Siemens.Welrator.Hmi.Utah.Framework.Resources.ViewSelectedEventHandler(this.OnViewSelectedEvent);
      }

      base.EventManager["DeviceTypeChanged"].Targets -= new Siemens.Welrator.Hmi.Utah.Device.DeviceTypeChangeEventHandler(this.OnDeviceTypeChanged);

      // Nulling the services ends this instance's hold on them; the lazy loaders would fetch fresh
      // ones if they were reached again.
      globalSelectionService = null;
      dynamicManager = null;
      animationRepertory = null;
      dynamicChangedService = null;
      iDynamicChangedService = null;
      dynamicSortingList = null;
      this.isCleanedUp = true;
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// Registers this snap-in as responsible for the HmiDynamic type, the same type that
    /// LoadDynamicManager uses as the key into ManagerHost.
    /// </summary>
    protected override void DoSetTypeResponsibility()
    {
      // Register responibility for specific type of data manager

      base.SnapInHost.Add(UtahTypeResolver.Resolve("." + prefixText + "HmiDynamic"), this);
    }

    protected override void DoCreateResources()
    {
    }

    /// <summary>
    /// The order matters: each service or manager is loaded before a handler is attached to it,
    /// because a += on a null reference would throw; the view-selection event is optional and
    /// checked for null, while DeviceTypeChanged is taken straight from the indexer.
    /// </summary>
    protected override void DoHookEvents()
    {
      LoadDynamicChangedService();
      LoadGlobalSelectionService();
      globalSelectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
      LoadDynamicManager();
      dynamicManager.ObjectChangedEvent += new ObjectChangedEventHandler(OnObjectChangedEvent);
      IEvent viewSelEvent = EventManager.GetEvent("ViewSelectedEvent", true, EventPromoteFlags.IgnoreHidden);
      if (viewSelEvent != null)
        viewSelEvent.Targets += new Siemens.Welrator.Hmi.Utah.Framework.Resources.ViewSelectedEventHandler(OnViewSelectedEvent);
      EventManager["DeviceTypeChanged"].Targets += new Siemens.Welrator.Hmi.Utah.Device.DeviceTypeChangeEventHandler(this.OnDeviceTypeChanged);
    }

    /// <summary>
    /// Only makes sure a dynamic manager is cached; attaching is always reported as successful.
    /// </summary>
    protected override bool DoAttach()
    {
      LoadDynamicManager();
      return true;
    }

    /// <summary>
    /// Reports every type as not visible, whatever case is asked for.
    /// </summary>
    public override bool IsVisible(Type hmiType, VisibleCases requestedCase)
    {
      return false;
    }

    protected override void DoDetach()
    {
      base.DoDetach();
    }

    /// <summary>
    /// A close query leaves all hooks in place; only a real detach (canCloseQuery false) runs
    /// Cleanup, and detaching is allowed either way.
    /// </summary>
    protected override PreDetachResult DoPreDetach(bool canCloseQuery)
    {
      if (!canCloseQuery)
      {
        Cleanup();
      }
      return PreDetachResult.DetachAllowed;
    }
    #endregion
    #region Drag And Drop (IDROP) with target as OldScreenItemView

    /// <summary>
    /// Passes an empty handle, so the overload below takes the source handle from the data object.
    /// </summary>
    DropResult IDrop.CanDrop(object dataobjectSource, IComponent targetAsComponent)
    {
      return ((IDrop)this).CanDrop(HmiObjectHandle.Empty, dataobjectSource, targetAsComponent); 
    }

    /// <summary>
    /// Answers a drag-over without changing anything: both helpers run with execute false. The
    /// checks run in order: a source handle and a target HMI object must exist, folders are
    /// refused, only tags, screens and popup screens pass, and the pair must pass IsTypeDroppable.
    /// For example, a tag dragged onto an IO field whose default property has no PropertyTag yet
    /// yields NeedToConfigure, and one that already holds a tag yields NeedOverwrite.
    /// </summary>
    DropResult IDrop.CanDrop(HmiObjectHandle handle, object dataobjectSource, IComponent targetAsComponent)
    {
      IDataObject sourceAsIDataObject = dataobjectSource as IDataObject;
      HmiObjectHandle srcHandle = HmiObjectHandle.Empty;
      IHmiObject screenItemView = null;

      // 1a. precondition
      srcHandle = !handle.IsEmpty ? handle : GetHandle(sourceAsIDataObject);
      screenItemView = GetHmiObject(targetAsComponent);
      if ((HmiObjectHandle.Empty == srcHandle) || (null == screenItemView))
      {
        // not droppable
        return DropResult.NotOk;
      }
      // 1b. control target type of drop must have a container
      if (TypeResolver.Folder == srcHandle.HmiType)
      {
        return DropResult.NotOk;
      }
      // 2.drop other types as tags
      if ((false == TypeResolver.IsTag(srcHandle.HmiType)) && 
          (false == TypeResolver.IsScreen(srcHandle.HmiType)) &&
          (false == TypeResolver.IsPopupScreen(srcHandle.HmiType)))
      {
        return DropResult.NotOk;
      }
      // 3. drop tag only on compatible types
      if (false == IsTypeDroppable(srcHandle.HmiType, screenItemView.SubType))
      {
        return DropResult.NotOk;
      }
      // Screens and popup screens go to the default-event path, where the script-event group and
      // default event decide between Ok and NotOk, and an existing EventScript turns the answer
      // into NeedOverwrite.
      if (TypeResolver.IsScreen(srcHandle.HmiType) || TypeResolver.IsPopupScreen(srcHandle.HmiType))
      {
        // do not ask for overwrite for other events apart from OnClick, since an overwitre question is not intuitive for these cases (especially KeyDown which has a recommendation problem)
        return DetermineDynamicWithDefaultEventScript(targetAsComponent, false).canDrop;
      }
      else if (TypeResolver.Tag == srcHandle.HmiType)
      {
        IFormatterService formatter = Context.GetService(typeof(IFormatterService)) as IFormatterService;
        IProjectMerger pm = formatter.GetProjectMerger(Context, sourceAsIDataObject);

        // do not ask for overwrite for tags, to avoid later the popup after a tag has been dropped
        return DetermineDynamicWithDefaultProperty(screenItemView, false).canDrop;
      }
      return DropResult.NotOk;
    }

    /// <summary>
    /// Gets the <see cref="HmiObjectHandle"/> of the system folder depending
    /// on the specified type.
    /// </summary>
    /// <param name="hmiType">The specified type.</param>
    /// <returns>Handle of type <see cref="HmiObjectHandle"/>.</returns>
    private HmiObjectHandle GetSystemFolder(Type hmiType)
    {

      HmiObjectHandle returnValue = HmiObjectHandle.Empty;
      IHmiObjects folders = ManagerHost[TypeResolver.Folder];

      if (folders != null)
      {
        // The fixed namespace prefix is stripped so that the stored SourceHmiType matches, e.g.
        // "Siemens.Welrator.Hmi.Utah.Dynamics.X" becomes ".Dynamics.X".
        string type = hmiType.FullName;
        if (type.StartsWith("Siemens.Welrator.Hmi.Utah"))
        {
          type = type.Remove(0, "Siemens.Welrator.Hmi.Utah".Length);
        }
        // The query matches both the stripped type name and the integer value of
        // FolderType.SystemFolder, e.g. SourceHmiType='.Dynamics.X' AND FolderType='<that
        // integer>'.
        MemberSelector selector =
          new MemberSelector(
                                 new ExcludeFilter(true, false, true),
                                 new StringFilter(string.Format("SourceHmiType='{0}' AND FolderType='{1}'", type, (int)FolderType.SystemFolder)),
                                 null);

        IList handles = DAHelper.LoadHandles(folders, selector, 1);

        // Only the first handle found is returned; the result stays Empty when there is no folder
        // manager or no folder matches.
        if (handles != null && handles.Count > 0)
        {
          returnValue = (HmiObjectHandle)handles[0];
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Both Drop overloads forward to MyDrop with modifyInViewAllowed set to true, so a drop may
    /// always enable dynamic modifying on the event script it fills.
    /// </summary>
    bool IDrop.Drop(object dataobjectSource, IComponent targetAsComponent, bool overwrite)
    {
      IDataObject sourceAsIDataObject = dataobjectSource as IDataObject;
      return MyDrop(HmiObjectHandle.Empty, sourceAsIDataObject, targetAsComponent, overwrite, true);
    }

    bool IDrop.Drop(HmiObjectHandle handle, object dataobjectSource, IComponent targetAsComponent, bool overwrite)
    {
      IDataObject sourceAsIDataObject = dataobjectSource as IDataObject;
      return MyDrop(handle, sourceAsIDataObject, targetAsComponent, overwrite, true);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Fixed compatibility table based on exact type equality: a Tag fits the IO field, web IO
    /// field and web date-time field; a screen or popup screen fits the softkey, button, web
    /// button, switch and web switch; every other source is refused. A subclass of a listed target
    /// type does not match.
    /// </summary>
    private bool IsTypeDroppable(Type sourceType, Type destinationType)
    {
      if (TypeResolver.Tag == sourceType)
      {
        if (  TypeResolver.ScreenItemIOField != destinationType &&
              TypeResolver.WebScreenItemIOField != destinationType &&
              TypeResolver.WebScreenItemDateTimeField != destinationType)
        {
          return false;
        }
        return true;
      }
      else if (TypeResolver.IsScreen(sourceType) || TypeResolver.IsPopupScreen(sourceType))
      {
        if (  TypeResolver.ScreenItemSoftkey == destinationType ||
              TypeResolver.ScreenItemButton == destinationType ||
              TypeResolver.WebScreenItemButton == destinationType  ||
              TypeResolver.ScreenItemSwitch == destinationType  ||
              TypeResolver.WebScreenItemSwitch == destinationType)
        {
          return true;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// Takes the handle of the first root object that the formatter service's project merger finds
    /// in the data object, and returns Empty when there are no roots.
    /// </summary>
    private HmiObjectHandle GetHandle(IDataObject d)
    {
      HmiObjectHandle returnValue = HmiObjectHandle.Empty;
      IFormatterService formatter = Context.GetService(typeof(IFormatterService)) as IFormatterService;
      IProjectMerger pm = formatter.GetProjectMerger(Context, d);
      IList roots = pm.GetRootObjects();

      if (roots != null && 0 < roots.Count)
      {
        returnValue = (HmiObjectHandle)roots[0];
      }
      return returnValue;
    }

    /// <summary>
    /// Returns the HmiObject of the component's site when that site is an IUtahSite; a component
    /// without a site, or with another kind of site, gives null.
    /// </summary>
    private IHmiObject GetHmiObject(IComponent targetAsComponent)
    {
      IHmiObject returnValue = null;
      IComponent comp = targetAsComponent;
      if (comp != null)
      {
        IUtahSite utahSite = comp.Site as IUtahSite;
        if (utahSite != null)
        {
          return utahSite.HmiObject; 
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Decides, and with execute true also prepares, a tag binding on the default property of the
    /// item's type. With exactly one PropertyTag the result is NeedToConfigure if no tag is set and
    /// NeedOverwrite if one is. With none, the result is NeedToConfigure, and execute creates the
    /// dynamic first. With two or more, or a single non-PropertyTag, canDrop stays NotOk.
    /// </summary>
    private DragAndDropData DetermineDynamicWithDefaultProperty(IHmiObject hmiObject, bool execute)
    {
      DragAndDropData draganddropdata = new DragAndDropData();
      string defaultProperty = "";
      // get default property for the screenItemView
      defaultProperty = ((DefaultPropertyAttribute)TypeDescriptor.GetAttributes(hmiObject.SubType)[typeof(DefaultPropertyAttribute)]).Name;

      if ((defaultProperty != "") && (null != defaultProperty))
      {
        // see if a dynamic of PropertyTag type and the default property as parent is already attached to the screen item?
        ArrayList requestedProperties = new ArrayList();
        requestedProperties.Add(defaultProperty);
        // This overload forwards with no secondary selection and createIfNotExists false, so it
        // only looks up dynamics and never creates one here.
        ArrayList dynamicObjects = ((IDynamicSnapIn)this).GetDynamicObjects(hmiObject, "PropertyTag", requestedProperties);
        if (1 == dynamicObjects.Count)
        {
          AnimationView av = (dynamicObjects[0] as DynamicObject).CompleteAnimationView;
          PropertyTag propertytag = av as PropertyTag;

          if (propertytag != null)
          {
            if (HmiObjectHandle.Empty == propertytag.TagValue) // there is no tag assigned to the dynamic
            {
              draganddropdata.canDrop = DropResult.NeedToConfigure;
              draganddropdata.animationView = av;
              draganddropdata.dynamicObject = dynamicObjects[0] as DynamicObject;
              return draganddropdata;
            }
            else // tag present
            {
              draganddropdata.canDrop = DropResult.NeedOverwrite;
              draganddropdata.animationView = av;
              draganddropdata.dynamicObject = dynamicObjects[0] as DynamicObject;
              return draganddropdata;
            }
          }
        }

        // create a new dynamic
        if (0 == dynamicObjects.Count)
        {
          // Creates the dynamic in the database and then queries again, so that the returned view
          // and DynamicObject wrap the stored object; the new dynamic is expected at index 0.
          if (execute)
          {
            ((IDynamicSnapIn)this).CreateNewDynamicInDataBase(hmiObject, "PropertyTag", defaultProperty);
            dynamicObjects = ((IDynamicSnapIn)this).GetDynamicObjects(hmiObject, "PropertyTag", requestedProperties);
            AnimationView av = (dynamicObjects[0] as DynamicObject).CompleteAnimationView;
            draganddropdata.animationView = av;
            draganddropdata.canDrop = DropResult.NeedToConfigure;
            draganddropdata.dynamicObject = dynamicObjects[0] as DynamicObject;
          }
          else
          {
            draganddropdata.canDrop = DropResult.NeedToConfigure;
          }
        }
      }
      return draganddropdata;
    }

    /// <summary>
    /// Finds the item's default event and checks that it is valid for the screen-change function
    /// through IsEventValidOnFunctionKey; an invalid event returns NotOk at once. An existing
    /// EventScript on that event gives NeedOverwrite; none gives Ok, and with execute true the
    /// EventScript is created. With two or more EventScripts on the event, canDrop stays Ok and no
    /// view is set.
    /// </summary>
    private DragAndDropData DetermineDynamicWithDefaultEventScript(IComponent compAsScreenItemView, bool execute)
    {

      IHmiObject hmiObject = GetHmiObject(compAsScreenItemView);

      DragAndDropData draganddropdata = new DragAndDropData();

      if (hmiObject != null)
      {
        // "OnClick" is the fallback, used when the proxy names no default event and no matching
        // event comes from its default-event list.
        string defaultEventName = "OnClick";
        IHmiDeviceProxy proxy = hmiObject.Proxy as IHmiDeviceProxy;
        if (proxy != null)
        {
          AttributeCollection attributes = TypeDescriptor.GetAttributes(proxy);
          DefaultEventAttribute dea = (DefaultEventAttribute)attributes[typeof(DefaultEventAttribute)];
          if (dea != null && dea.Name != null)
          {
            defaultEventName = dea.Name;
          }
          else
          {
            DefaultEventListAttribute dela = (DefaultEventListAttribute)attributes[typeof(DefaultEventListAttribute)];
            if (dela != null && dela.DefaultEventList != null)
            {
              // if we use converters the ScriptEventAttribute disappears. Therefore we use the workaround to re-involve the RunTimeScriptEvents as well.
              // Caution: this can find events that are designtime-only in the converter.
              EventDescriptorCollection eventDescriptorCollection = null;
              // Control-derived components are filtered only by Browsable(true), while other
              // components must also carry ScriptEventAttribute for their events to count.
              if (compAsScreenItemView.GetType().IsSubclassOf(typeof(Control)))
              {
                eventDescriptorCollection = TypeDescriptor.GetEvents(compAsScreenItemView, new Attribute[]{new BrowsableAttribute(true)});
              }
              else // custom controls
              {
                eventDescriptorCollection = TypeDescriptor.GetEvents(compAsScreenItemView, new Attribute[]{new BrowsableAttribute(true), new  ScriptEventAttribute()});
              }
              if (eventDescriptorCollection != null && eventDescriptorCollection.Count > 0)
              {
                foreach (EventDescriptor ed in eventDescriptorCollection)
                {
                  // The component's event order decides which entry wins, not the order of
                  // DefaultEventList; the first event found in the list becomes the default.
                  if (dela.DefaultEventList.Contains(ed.Name))
                  {
                    defaultEventName = ed.Name;
                    break;
                  }
                }
              }
            }
          }
        }
        string scriptEventGroupString = "";
        // A component that supplies its own group through IScriptEventGroup overrides the
        // ScriptEventGroupAttribute on its type. If neither exists, the group stays empty, which
        // IsEventValidOnFunctionKey always rejects.
        IScriptEventGroup iseg = compAsScreenItemView as IScriptEventGroup;
        if (iseg != null)
        {
          scriptEventGroupString = iseg.GetScriptEventGroup();
        }
        else
        {
          ScriptEventGroupAttribute seg = (ScriptEventGroupAttribute)(TypeDescriptor.GetAttributes(compAsScreenItemView)[typeof(ScriptEventGroupAttribute)]);
          if (seg != null)
          {
            scriptEventGroupString = seg.Eventgroup;
          }
        }
        if (((IDynamicSnapIn)this).IsEventValidOnFunctionKey(scriptEventGroupString, defaultEventName))
        {
          draganddropdata.canDrop = DropResult.Ok;
        }
        else
        {
          draganddropdata.canDrop = DropResult.NotOk;
        }
        if (DropResult.NotOk == draganddropdata.canDrop)
        {
          return draganddropdata;
        }

        ArrayList requestValues = new ArrayList();
        requestValues.Add(defaultEventName);

        // see if an EventScript dynamic with the default-event as parent is already attached to the screen item control?
        ArrayList dynamicObjects = ((IDynamicSnapIn)this).GetDynamicObjects(hmiObject, "EventScript", requestValues);
        // An existing EventScript means the drop would replace its function list, so the answer
        // becomes NeedOverwrite.
        if (1 == dynamicObjects.Count)
        {
          AnimationView av = (dynamicObjects[0] as DynamicObject).CompleteAnimationView;
          draganddropdata.animationView = av;
          draganddropdata.dynamicObject = dynamicObjects[0] as DynamicObject;
          draganddropdata.canDrop = DropResult.NeedOverwrite;
        }

        // create a new dynamic
        if (0 == dynamicObjects.Count)
        {
          if (execute)
          {
            ((IDynamicSnapIn)this).CreateNewDynamicInDataBase(hmiObject, "EventScript", defaultEventName);
            dynamicObjects = ((IDynamicSnapIn)this).GetDynamicObjects(hmiObject, "EventScript", requestValues);

            AnimationView av = (dynamicObjects[0] as DynamicObject).CompleteAnimationView;
            draganddropdata.animationView = av;
            draganddropdata.canDrop = DropResult.Ok;
            draganddropdata.dynamicObject = dynamicObjects[0] as DynamicObject;
          }
          else
          {
            draganddropdata.canDrop = DropResult.Ok;
          }
        }
      }
      return draganddropdata;
    }

    /// <summary>
    /// Convenience overload for CreateDynamicWithEventScript; an empty handle makes MyDrop read the
    /// source from the data object.
    /// </summary>
    private bool MyDrop(IDataObject sourceAsIDataObject, IComponent targetAsComponent, bool overwrite, bool modifyInViewAllowed)
    {
      return MyDrop(HmiObjectHandle.Empty, sourceAsIDataObject, targetAsComponent, overwrite, modifyInViewAllowed);
    }

    /// <summary>
    /// Carries out a drop and returns true only when something was written. It repeats the CanDrop
    /// checks except the folder test, and requires the source handle to resolve to an object in
    /// this context. A screen or popup screen then becomes a single system-function entry on the
    /// target's default-event EventScript; a tag is stored as the TagValue of the default-property
    /// PropertyTag.
    /// </summary>
    private bool MyDrop(HmiObjectHandle handle, IDataObject sourceAsIDataObject, IComponent targetAsComponent, bool overwrite, bool modifyInViewAllowed)
    {
      DragAndDropData draganddropdata = null;

      HmiObjectHandle srcHandle = HmiObjectHandle.Empty;
      IHmiObject screenItemView = null;

      // 1a. precondition
      srcHandle = !handle.IsEmpty ? handle : GetHandle(sourceAsIDataObject);
      screenItemView = GetHmiObject(targetAsComponent);
      if ((HmiObjectHandle.Empty == srcHandle) || (null == screenItemView))
      {
        // not droppable
        return false;
      }
      // 2.drop other types as tags
      if ((false == TypeResolver.IsTag(srcHandle.HmiType)) && 
          (false == TypeResolver.IsScreen(srcHandle.HmiType)) &&
          (false == TypeResolver.IsPopupScreen(srcHandle.HmiType)))
      {
        return false;
      }
      // 3. drop tag only on compatible types
      if (false == IsTypeDroppable(srcHandle.HmiType, screenItemView.SubType))
      {
        return false;
      }
      IFormatterService formatter = Context.GetService(typeof(IFormatterService)) as IFormatterService;
      IProjectMerger pm = formatter.GetProjectMerger(Context, sourceAsIDataObject);

      // A handle that does not resolve to an object in this context ends the drop before any
      // dynamic is created.
      if (null == srcHandle.GetHmiObject(Context))
      {
        return false;
      }


      if (HmiObjectHandle.Empty != srcHandle)
      {

        if (TypeResolver.IsScreen(srcHandle.HmiType) || TypeResolver.IsPopupScreen(srcHandle.HmiType))
        {
          // With execute true, a missing EventScript is created here, before the overwrite
          // decision below.
          draganddropdata = DetermineDynamicWithDefaultEventScript(targetAsComponent, true);
          // An existing script without the overwrite flag, or an event that is not valid, stops
          // the drop with false and leaves the target unchanged.
          if (((DropResult.NeedOverwrite == draganddropdata.canDrop) && (false == overwrite)) ||
            (DropResult.NotOk == draganddropdata.canDrop))
          {
            return false;
          }
          if (DropResult.NeedOverwrite == draganddropdata.canDrop)
          {
            if (overwrite)
            {
              (draganddropdata.animationView as EventScript).DeleteAllFunctionListEntries();
            }
          }
          EventScript eventScript = draganddropdata.animationView as EventScript;

          // Modifying is only ever switched on here: a script that already allows it keeps it,
          // even when modifyInViewAllowed is false.
          if (!eventScript.DynamicModifyingEnabled)
          {
            eventScript.DynamicModifyingEnabled = modifyInViewAllowed;
          }
          IFunctionListEntry functionListEntry = eventScript.CreateFunctionListEntry();

          if (TypeResolver.IsScreen(srcHandle.HmiType))
          {
            // Same GUID as screenChangeFunction in IsEventValidOnFunctionKey. The function is
            // expected to take exactly two parameters: the screen handle goes to the first, and 0
            // to the second.
            Guid systemFunctionGUID = new Guid("BEC8F1E5-2AB1-45F6-AD91-1D37C469EB91");
            functionListEntry.Function = eventScript.GetSystemScript(systemFunctionGUID);
            functionListEntry.Position = 0;
            using (IHmiObjectCollection parameterCol = functionListEntry.ParameterInstances)
            {
              // A function with any other parameter count ends the drop with false after the entry
              // has already been created.
              if (parameterCol.Count != 2)
              {
                // incompatible functionlist
                return false;
              }

              IParameterInstance screenParam = parameterCol[0] as IParameterInstance;
              IHmiObject obj = srcHandle.GetHmiObject(Context);
              screenParam.HmiObjectValue = obj.Handle;
              (parameterCol[1] as IParameterInstance).NativeValue = 0;
            }
          }
          else if (TypeResolver.IsPopupScreen(srcHandle.HmiType))
          {
            // Popup screens use a different system function that takes seven parameters; the first
            // receives the popup's handle and the other six receive the fixed values set below.
            Guid systemFunctionGUID = new Guid("9E00F62E-94CF-4D5E-903C-0DC21B8239FD");
            functionListEntry.Function = eventScript.GetSystemScript(systemFunctionGUID);
            functionListEntry.Position = 0;
            using (IHmiObjectCollection parameterCol = functionListEntry.ParameterInstances)
            {
              if (parameterCol.Count != 7)
              {
                // incompatible functionlist
                return false;
              }
              (parameterCol[0] as IParameterInstance).HmiObjectValue = srcHandle.GetHmiObject(Context).Handle;
              (parameterCol[1] as IParameterInstance).NativeValue = 0;
              (parameterCol[2] as IParameterInstance).NativeValue = 0;
              (parameterCol[3] as IParameterInstance).NativeValue = -1;
              (parameterCol[4] as IParameterInstance).NativeValue = 0;
              (parameterCol[5] as IParameterInstance).NativeValue = 0;
              (parameterCol[6] as IParameterInstance).NativeValue = 1;
            }
          }
          // Marks the configuration as finished, then announces FunctionListChanged for the target
          // item so that listeners can refresh its event list.
          eventScript.SetDynamicConfigurationTerminated();
          iDynamicChangedService.FireDynamicEventListChanged((int)DynamicEvent.FunctionListChanged, screenItemView.Handle);
          return true;
        }
        else
        {
          // Tag path: with execute true, a missing PropertyTag is created first, so
          // NeedToConfigure here means the dynamic now exists and only needs its tag.
          draganddropdata = DetermineDynamicWithDefaultProperty(screenItemView, true);

          // Only NeedToConfigure, or NeedOverwrite with overwrite set, binds the tag. The property
          // sheet is then switched to its General category.
          if ((DropResult.NeedToConfigure == draganddropdata.canDrop) ||
              ((DropResult.NeedOverwrite == draganddropdata.canDrop) && overwrite))
          {
            PropertyTag propTag = draganddropdata.animationView as PropertyTag;
            propTag.TagValue = srcHandle;
            // Requires dynamicChangedService to be loaded, which DoHookEvents does; the notice
            // carries the changed dynamic, and the follow-up request switches the item's property
            // sheet to "General".
            dynamicChangedService.FireDynamicChanged(draganddropdata.dynamicObject);
            dynamicChangedService.FireDynamicEventRequestToChangePropertySheetCategory(screenItemView.Handle, "General");
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Reacts only to changes of the three trigger-related property names, loads the changed
    /// service if needed, and raises a dynamic-changed notice with a null argument.
    /// </summary>
    private void OnObjectChangedEvent(object sender, ObjectChangedEventArgs e)
    {
      if (e != null)
      {
        string propertyName = e.PropertyName.ToString();
        if (("TriggerHmiObject" == propertyName) || ("HmiObjectHandlesInTriggerTable" == propertyName) ||
          ("Triggers" == propertyName))
        {
          LoadDynamicChangedService();
          iDynamicChangedService.FireDynamicChanged(null);
        }
      }
    }

    /// <summary>
    /// A device-type switch rebuilds the animation repertory for the new device's proxy type; when
    /// the type string matches the last one, nothing changes.
    /// </summary>
    private void OnDeviceTypeChanged(object sender, DeviceTypeChangeEventArgs e)
    {
      this.AdjustAnimationRepertoryForActualDevice( e.NewDeviceTypeInfo.DeviceType);
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Records which snap-in owns the newly selected view. A null view clears the record, while a
    /// view without a snap-in leaves the previous name in place.
    /// </summary>
    private void OnViewSelectedEvent(object sender, ViewSelectedEventArgs e)
    {
      IView v = e.SelectedView;

      if (v == null)
      {
        lastSnapInSelected = "";
      }
      else
      {
        if (v.SnapIn != null)
        {
          lastSnapInSelected = v.SnapIn.GetType().FullName;
        }
      }
    }

    private void LoadGlobalSelectionService()
    {
      if (globalSelectionService == null)
      {
        globalSelectionService = Context.GetService(typeof(IGlobalSelectionService)) as IGlobalSelectionService;
      }
    }

    /// <summary>
    /// Loads from this snap-in's own ManagerHost and resets lastSelectedObject, so the next
    /// LoadDynamicManager(IHmiObject) call looks up its manager again even for a handle it has seen
    /// before.
    /// </summary>
    private DynamicManager LoadDynamicManager()
    {
      if (dynamicManager == null)
      {
        lastSelectedObject = HmiObjectHandle.Empty;
        dynamicManager = (DynamicManager)base.ManagerHost[UtahTypeResolver.Resolve("." + prefixText + "HmiDynamic")];
      }
      return dynamicManager;
    }

    /// <summary>
    /// A null object returns whatever manager is cached, which may be null. A new handle, or a
    /// missing manager, triggers a lookup in the object's own context. Selecting A, then A again,
    /// does one lookup; selecting A and then B does two. With no IManagerHost in that context it
    /// returns null but keeps the old field.
    /// </summary>
    private DynamicManager LoadDynamicManager(IHmiObject selectedObject)
    {
      if (selectedObject != null)
      {
        if ((lastSelectedObject != selectedObject.Handle) || (null == dynamicManager))
        {
          lastSelectedObject = selectedObject.Handle;
          IManagerHost mgrHost = selectedObject.Context.GetService(typeof(IManagerHost)) as IManagerHost;
          if (null != mgrHost)
          {
            this.dynamicManager = mgrHost[TypeResolver.Dynamic] as DynamicManager;
          }
          else
            return null;
        }
      }
      return this.dynamicManager;
    }

    /// <summary>
    /// Guards on the interface field and fills both fields from the same cast, so they always refer
    /// to the same service object.
    /// </summary>
    private void LoadDynamicChangedService()
    {
      if (null == iDynamicChangedService)
      {
        dynamicChangedService = this.Context.GetService(typeof(IDynamicChangedService)) as DynamicChangedService;
        iDynamicChangedService = dynamicChangedService;
      }
    }

    /// <summary>
    /// The getter loads the repertory on first use, so callers never see a null repertory unless
    /// loading throws; the setter lets device adjustment swap in a rebuilt one.
    /// </summary>
    [NotScan]
    private AnimationRepertory AnimationRepertory
    {
      get
      {
        LoadAnimationRepertory();
        return animationRepertory;
      }
      set
      {
        animationRepertory = value;
      }
    }

    /// <summary>
    /// Builds the repertory once from the configured base directory. It also sets the static
    /// AnimationView.AnimationGroups, so every view shares the groups of this first load.
    /// </summary>
    private void LoadAnimationRepertory()
    {
      if (null != animationRepertory)
      {
        return;
      }
      IConfiguration conf = Context.GetService(typeof(IConfiguration)) as IConfiguration;
      baseDirectoryUTAH = conf.BaseDirectory;
      AnimationRepertory = new AnimationRepertory(baseDirectoryUTAH);

      AnimationView.AnimationGroups = AnimationRepertory.AnimationGroups;  // AnimationView has a static AnimationGroups member that is filled in here. This information is needed for the creation of tooltips.
    }

    // Returns the HmiObject for a selectedObject. Typically this is the IUtahSite's
    // HmiObject, but it could be a different object if someone has instructred something 
    // else in the selected object's (usually will be a screen object) parent chain.
    private IHmiObject GetHmiObjectFromObject(object selectedObject)
    {
      IHmiObject hmiObject = null;

      hmiObject = selectedObject as IHmiObject;

      if (hmiObject == null)
      {
        IComponent comp = selectedObject as IComponent;

        if (comp != null)
        {
          IUtahSite utahSite = comp.Site as IUtahSite;

          if (utahSite != null)
          {
            hmiObject = utahSite.HmiObject;
          }
        }
      }

      return hmiObject;
    }

    /// <summary>
    /// Resolves the current primary selection in three steps: as an IHmiObject, through a
    /// component's IUtahSite, and through an IHmiDeviceProxy's BaseHmiObject. It returns null when
    /// the selection service is not loaded or nothing is selected.
    /// </summary>
    private IHmiObject DetermineSelectedObject()
    {
      IHmiObject selectedObject = null;

      if (globalSelectionService != null)
      {
        object o = globalSelectionService.PrimarySelection;

        if (o != null)
        {
          selectedObject = o as IHmiObject;

          if (selectedObject == null)
          {
            IComponent comp = o as IComponent;

            if (comp != null)
            {
              IUtahSite utahSite = comp.Site as IUtahSite;

              if (utahSite != null)
              {
                selectedObject = utahSite.HmiObject;
              }
            }
          }

          if (selectedObject == null)
          {
            IHmiDeviceProxy proxy = o as IHmiDeviceProxy;

            if (proxy != null)
            {
              selectedObject = proxy.BaseHmiObject;
            }
          }
        }
      }

      return selectedObject;
    }

    /// <summary>
    /// Uppercases only the current name, so the SupportedViews entries must already be uppercase to
    /// match; e.g. "A.B.ViewSnapIn" is compared as "A.B.VIEWSNAPIN". A description without
    /// SupportedViews is never supported.
    /// </summary>
    private bool IsActualViewSupportedByAnimation(string actualSnapInSelected, AnimationDescription ad)
    {
      string upperCaseSnapInSelected = actualSnapInSelected.ToUpper();
      if (ad.SupportedViews == null)
      {
        return false;
      }

      for (int i = 0; i < ad.SupportedViews.Length; i++)
      {
        if (upperCaseSnapInSelected == ad.SupportedViews[i])
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Creates a stored HmiDynamic of the description's full name under the selected object, or a
    /// free one under "Dynamics\\" when the object is null. It binds a new view to it and wraps the
    /// view with the description's control type, category and ID. It returns null when no manager
    /// can be found.
    /// </summary>
    private DynamicObject CreateNewDynamic(IHmiObject selectedObject, AnimationDescription animationDescription)
    {
      if (LoadDynamicManager(selectedObject) == null)
      {
        return null;
      }

      // Calls the description's stored constructor with no arguments; the binding flags allow
      // non-public constructors as well.
      AnimationView av = (AnimationView)animationDescription.CInfo.Invoke(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null);

      HmiDynamic hmiDynamic = null;
      if (null != selectedObject)
      {
        IHmiObject hmiDyn = dynamicManager.CreateHmiObject(selectedObject.Handle, animationDescription.FullAnimationName);
        if (hmiDyn != null)
        {
          hmiDynamic = hmiDyn.BaseHmiObject as HmiDynamic;
        }
      }
      else
      {
        IHmiObject hmiDyn = dynamicManager.CreateHmiObject("Dynamics\\");
        if (hmiDyn != null)
        {
          hmiDynamic = hmiDyn.BaseHmiObject as HmiDynamic;
        }
      }
      av.Initialize(hmiDynamic, false);
      return new DynamicObject(av, av.DynamicName, animationDescription.UserControlType, animationDescription.Category, animationDescription.InternalID);
    }

    /// <summary>
    /// Linear search by InternalID that returns the first match, or null when there is no match or
    /// no description list.
    /// </summary>
    private AnimationDescription GetAnimationDescription(string dataDescriptionName)
    {
      if (AnimationRepertory.AnimationDescriptions == null)
      {
        return null;
      }

      for (int i = 0; i < AnimationRepertory.AnimationDescriptions.Count; i++)
      {
        AnimationDescription ad = AnimationRepertory.AnimationDescriptions[i] as AnimationDescription;

        if (dataDescriptionName == ad.InternalID)
        {
          return ad;
        }
      }

      return null;
    }

    /// <summary>
    /// Same search as above, keyed on FullAnimationName, the value stored as a dynamic's
    /// HmiSubType.
    /// </summary>
    private AnimationDescription GetAnimationDescriptionForFullDynamicName(string fullDynamicName)
    {
      if (AnimationRepertory.AnimationDescriptions == null)
      {
        return null;
      }

      for (int i = 0; i < AnimationRepertory.AnimationDescriptions.Count; i++)
      {
        AnimationDescription ad = AnimationRepertory.AnimationDescriptions[i] as AnimationDescription;

        if (fullDynamicName == ad.FullAnimationName)
        {
          return ad;
        }
      }
      return null;
    }

    /// <summary>
    /// Lists the animations that could still be added to the object. A description qualifies when
    /// it is visible in the toolbox and all its category bits lie within catType. It must also be
    /// Enable for the view object, not yet configured (compared by InternalID), and available on
    /// the current device. Each one gets a view initialized against the manager and the object's
    /// handle, with no stored dynamic.
    /// </summary>
    private ArrayList GetAllNotConfiguredDynamics(object viewObject, IHmiObject selectedObject, ArrayList configuredDynamics, CategoryType catType)
    {
      ArrayList notConfigDynamics = new ArrayList();

      DynamicAvailabilityState dynamicAvailabilityState = DynamicAvailabilityState.Invisible;

      if ((AnimationRepertory != null) && (AnimationRepertory.AnimationDescriptions.Count > 0))
      {
        bool activeXContainer = TypeResolver.IsActiveXContainer(GetHmiObjectFromObject(viewObject).SubType);

        foreach (AnimationDescription ad in AnimationRepertory.AnimationDescriptions)
        {
          // (ad.Category & catType) == ad.Category holds only when every bit of ad.Category is
          // also set in catType; with CategoryType.All every description passes, while a narrower
          // catType drops descriptions that carry any other bit.
          if (ad.VisibleInToolbox && (ad.Category & catType) == ad.Category)
          {
            dynamicAvailabilityState = GetDynamicAvailabilityState(viewObject, lastSnapInSelected, ad.InternalID, activeXContainer);
            if (dynamicAvailabilityState == DynamicAvailabilityState.Enable && !ExistsDynamicInDynamicObjectArray(configuredDynamics, ad.InternalID) && ad.AvailableOnActualDevice)
            {
              AnimationView av = (AnimationView)ad.CInfo.Invoke(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null);
              LoadDynamicManager(selectedObject);
              av.Initialize(this.dynamicManager, selectedObject.Handle, ad.FullAnimationName);
              notConfigDynamics.Add(new DynamicObject(av, av.DynamicName, ad.UserControlType, ad.Category, ad.InternalID));
            }
          }
        }
      }
      return notConfigDynamics;
    }

    /// <summary>
    /// Matches on AnimationDescriptionID, so a configured dynamic blocks its description whatever
    /// its state or property.
    /// </summary>
    private bool ExistsDynamicInDynamicObjectArray(ArrayList configuredDynamics, string internalDynamicID)
    {
      foreach (DynamicObject dynObj in configuredDynamics)
      {
        if (dynObj.AnimationDescriptionID == internalDynamicID)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// ActiveX containers are judged only by whether they expose a BackColor or ForeColor property.
    /// The type converter's property list is preferred over the plain TypeDescriptor list.
    /// </summary>
    private DynamicAvailabilityState GetDynamicAvailabilityStateForActiveX(object selectedViewObject)
    {
      TypeConverter converter = null;
      PropertyDescriptorCollection propDes = PropertyDescriptorCollection.Empty;
      converter = TypeDescriptor.GetConverter(selectedViewObject);
      if (converter != null)
      {
        propDes = converter.GetProperties(selectedViewObject);
      }
      else
      {
        propDes = TypeDescriptor.GetProperties(selectedViewObject);
      }
      if (propDes == null)
      {
        return DynamicAvailabilityState.Disable;
      }
      PropertyDescriptor backColor = propDes[stringBackColor];
      PropertyDescriptor foreColor = propDes[stringForeColor];

      if (backColor == null && foreColor == null)
      {
        return DynamicAvailabilityState.Disable;
      }
      return DynamicAvailabilityState.Enable;
    }

    /// <summary>
    /// Looks up the description by InternalID; if none matches, the result is Unknown. GraphX
    /// groups pass only when their essential properties are limited to Top, Left and Rotatable and
    /// no child with a proxy is disabled; this check recurses. The current view must be supported,
    /// or the result is Invisible. Then every essential property must be usable on the object, or
    /// the result is Disable; otherwise it is Enable.
    /// </summary>
    private DynamicAvailabilityState GetDynamicAvailabilityState(object selectedViewObject, string actualSnapInSelected, string dataDescriptionName, bool activeXContainer)
    {
      foreach (AnimationDescription ad in AnimationRepertory.AnimationDescriptions)
      {
        if (ad.InternalID == dataDescriptionName)
        {
          if (TypeResolver.IsGraphXGroup(selectedViewObject.GetType()) || TypeResolver.IsGraphXWebGroup(selectedViewObject.GetType()))
          {
            // Check, if the animation has all group-compatible EssentialProperties
            foreach (string essProp in ad.EssentialProperties)
            {
              if (!essProp.Equals("Top", StringComparison.InvariantCultureIgnoreCase) &&
                  !essProp.Equals("Left", StringComparison.InvariantCultureIgnoreCase) && 
                  !essProp.Equals("Rotatable", StringComparison.InvariantCultureIgnoreCase))
              {
                return DynamicAvailabilityState.Disable;
              }
            }

            // Check, if all contained items are eligible for the animation
            foreach (IScreenItemView child in (System.Collections.Generic.IEnumerable<IScreenItemView>)selectedViewObject)
            {
              if (child?.HmiScreenItem?.Proxy != null)
              {
                if (GetDynamicAvailabilityState(child, actualSnapInSelected, dataDescriptionName, activeXContainer) == DynamicAvailabilityState.Disable)
                {
                  return DynamicAvailabilityState.Disable;
                }
              }
            }
          }
          if (IsActualViewSupportedByAnimation(actualSnapInSelected, ad))
          {
            DynamicAvailabilityState dynamicAvailabilityState = DynamicAvailabilityState.Enable;
            if (ad.EssentialProperties != null)
            {
              if (selectedViewObject != null)
              {
                for (int j = 0; j < ad.EssentialProperties.Length; j++)
                {
                  // Entry 0 decides this test: for an ActiveX container whose first essential
                  // property is "Flashing", the result comes straight from the BackColor/ForeColor
                  // check on the first pass.
                  if (activeXContainer && ad.EssentialProperties[0] == "Flashing")
                  {
                    return GetDynamicAvailabilityStateForActiveX(selectedViewObject);
                  }
                  // Entries beginning with a space are not checked at all, and neither is any
                  // entry when the animation is not available on the current device; such cases
                  // keep the Enable result.
                  if (!ad.EssentialProperties[j].StartsWith(" ") && ad.AvailableOnActualDevice)
                  {
                    if (ad.EssentialProperties[j].EndsWith("Attribute"))
                    {
                      // The entry names an attribute class in the common base namespace, e.g.
                      // "AnimationForeColorAttribute" resolves as
                      // ".Common.Base.AnimationForeColorAttribute", and is created with its
                      // parameterless constructor.
                      object o = Activator.CreateInstance(UtahTypeResolver.Resolve(".Common.Base." + ad.EssentialProperties[j]));
                      if (o == null)
                      {
                        return DynamicAvailabilityState.Disable;
                      }
                      // For some controls, the background/foreground color is hidden because it's not supported. 
                      // The animation should not be avaiable in this case.
                      bool attributeAvailable = false;
                      AnimationForeColorAttribute foreColorAttribute = o as AnimationForeColorAttribute;
                      if (foreColorAttribute != null)
                      {
                        attributeAvailable = foreColorAttribute.Available;
                      }
                      AnimationBackColorAttribute backColorAttribute = o as AnimationBackColorAttribute;
                      if (backColorAttribute != null)
                      {
                        attributeAvailable = backColorAttribute.Available;
                      }
                      if (attributeAvailable == false)
                      {
                        return DynamicAvailabilityState.Disable;
                      }
                      // At least one property of the object must pass the filter built from the
                      // attribute instance; otherwise the animation is disabled for this object.
                      PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(selectedViewObject, new Attribute[] { (Attribute)o });
                      if (properties != null && properties.Count != 0)
                      {
                        continue;
                      }
                      return DynamicAvailabilityState.Disable;
                    }
                    else
                    {
                      PropertyDescriptorCollection propDes = PropertyDescriptorCollection.Empty;
                      TypeConverter converter = null;
                      converter = TypeDescriptor.GetConverter(selectedViewObject);
                      if (converter != null)
                      {
                        propDes = converter.GetProperties(selectedViewObject);
                      }
                      else
                      {
                        propDes = TypeDescriptor.GetProperties(selectedViewObject);
                      }
                      if (propDes == null)
                      {
                        return DynamicAvailabilityState.Unknown;
                      }
                      // A property found in the AnimationBrowsable(true) set passes. Otherwise,
                      // one found in the AnimationBrowsable(false) set disables the animation. A
                      // property in neither set passes only if the converter or type descriptor
                      // lists it at all.
                      PropertyDescriptorCollection browsableProperties = TypeDescriptor.GetProperties(selectedViewObject, new Attribute[] 
                      { 
                        new AnimationBrowsableAttribute(true)
                      });
                      PropertyDescriptorCollection nonBrowsableProperties = TypeDescriptor.GetProperties(selectedViewObject, new Attribute[] 
                      { 
                        new AnimationBrowsableAttribute(false)
                      });
                      PropertyDescriptor thePropDes = propDes[ad.EssentialProperties[j]];
                      PropertyDescriptor browsablePropDes = null;
                      PropertyDescriptor nonBrowsablePropDes = null;
                      if (browsableProperties != null && browsableProperties.Count > 0)
                      {
                        browsablePropDes = browsableProperties[ad.EssentialProperties[j]];
                      }
                      if (nonBrowsableProperties != null && nonBrowsableProperties.Count > 0)
                      {
                        nonBrowsablePropDes = nonBrowsableProperties[ad.EssentialProperties[j]];
                      }
                      if (browsablePropDes == null)		// If dots are not available
                      {
                        if (nonBrowsablePropDes != null)	// But property is explicitly marked as not-browsable
                        {
                          return DynamicAvailabilityState.Disable;
                        }
                        else                                  // Or property is just not available in the defined object
                        {
                          if (thePropDes == null)
                          {
                            return DynamicAvailabilityState.Disable;
                          }
                        }  // if (theProps != null) inside else of nonBrowsable
                      }  // if (browsableProps == null)
                    }  // else of if (ad.EssentialProperties[j].EndsWith("Attribute")
                  }  // if (!ad.EssentialProperties[j].StartsWith(" ") && ad.AvailableOnActualDevice)
                }		// For.. J
              }			// if (selectedViewObject != null)
            }			// if (ad.EssentialProperties != null)
            // Every rejection above returns early, so reaching this line means the value is still
            // Enable.
            return dynamicAvailabilityState;
          }		// if (IsActualViewSupportedByAnimation(actualSnapInSelected, ad))
          return DynamicAvailabilityState.Invisible;
        }		// if (ad.InternalID == dataDescriptionName)
      }		// foreach (AnimationDescription ad in AnimationRepertory.AnimationDescriptions)
      return DynamicAvailabilityState.Unknown;
    }

    /// <summary>
    /// Without a view object, the availability check is skipped and only device availability
    /// filters the list.
    /// </summary>
    private ArrayList GenerateDynamicObjectArray(IList forwardList, bool invokeAnimationViewConstructor, CategoryType catType)
    {
      return GenerateDynamicObjectArray(forwardList, invokeAnimationViewConstructor, catType, null);
    }

    /// <summary>
    /// Turns the dynamics found for an object into DynamicObjects. Each entry's HmiSubType picks
    /// its description and type. Entries are dropped when the description is unavailable on the
    /// device, not Enable for the given view object, or its type cannot be resolved. With
    /// invokeAnimationViewConstructor false the view stays null, which suits pure existence checks.
    /// </summary>
    private ArrayList GenerateDynamicObjectArray(IList forwardList, bool invokeAnimationViewConstructor, CategoryType catType, object viewObject)
    {
      string userControlName = "";
      Type userControlType = null;

      AnimationView av = null;
      ArrayList arrayOfDynamicObjects = new ArrayList();
      string subType = "";
      if (forwardList == null || forwardList.Count == 0)
      {
        return new ArrayList();
      }

      bool activeXContainer = false;
      if (viewObject != null)
      {
        activeXContainer = TypeResolver.IsActiveXContainer(GetHmiObjectFromObject(viewObject).SubType);
      }

      for (int i = 0; i < forwardList.Count; i++)
      {
        // we use the hmidynamic value object instead of the hmiobject, because there is no other way for gaining under which category (dynamictype) the dynamic is att attached in db
        // the information is not initialized in hmidynamic if we come to event from selection changed. this changes p. ex. if we come from inspecting or compiling, just an event leads to
        // creation of correct / fresh hmiobjects
        HmiDynamic hmiDyn = null;
        IHmiObject ho = forwardList[i] as IHmiObject;

        if (ho != null)
        {
          // Entries that are not IHmiObjects, or whose base object is not an HmiDynamic, are
          // skipped silently.
          hmiDyn = ho.BaseHmiObject as HmiDynamic;
        }

        if (hmiDyn != null)
        {
          subType = hmiDyn.HmiSubType;
          AnimationDescription ad = GetAnimationDescriptionForFullDynamicName(subType);
          if (ad.AvailableOnActualDevice)
          {
            DynamicAvailabilityState dynamicAvailabilityState = DynamicAvailabilityState.Enable;
            if (viewObject != null)
            {
              dynamicAvailabilityState = GetDynamicAvailabilityState(viewObject, lastSnapInSelected, ad.InternalID, activeXContainer);
            }
            if (dynamicAvailabilityState == DynamicAvailabilityState.Enable)
            {
              Type t = DetermineTypeFromAnimationName(subType);
              if (null != t)
              {
                AttributeCollection attrs = TypeDescriptor.GetAttributes(t);

                // The attribute type is resolved by name, and its kind is checked before the cast,
                // so the cast succeeds for DynamicDescriptionAttribute and any subclass.
                Type attrType = UtahTypeResolver.Resolve(".Dynamics.DynamicDescriptionAttribute");

                Attribute dynDesc = attrs[attrType];

                if ((dynDesc.GetType().IsSubclassOf(typeof(DynamicDescriptionAttribute))) || (dynDesc.GetType() == typeof(DynamicDescriptionAttribute)))
                {
                  userControlType = ((DynamicDescriptionAttribute)dynDesc).UserControlType;
                  userControlName = ((DynamicDescriptionAttribute)dynDesc).DynamicName;
                }
                if (invokeAnimationViewConstructor)
                {
                  av = (AnimationView)t.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null);
                  // With a constructed view, the name shown comes from the view, overriding the
                  // DynamicName read from the attribute.
                  av.Initialize(hmiDyn, true);
                  userControlName = av.DynamicName;
                }
                else
                {
                  av = null;
                }
                string animDescID = "";
                if (ad != null)
                {
                  animDescID = ad.InternalID;
                }
                arrayOfDynamicObjects.Add(new DynamicObject(av, userControlName, userControlType, ad.Category, animDescID));
              }
            }
          }
        }
      }
      return arrayOfDynamicObjects;
    }

    /// <summary>
    /// True when the object already has any dynamic of this description's full name, on any
    /// property.
    /// </summary>
    private bool IsAnimationAlreadyUsed(IHmiObject selectedObject, AnimationDescription animationDescription)
    {
      IDynamicObject dynamicObject = IsAnimationAlreadyUsed(selectedObject, animationDescription.FullAnimationName, null);
      if (dynamicObject == null)
      {
        return false;
      }
      return true;
    }

    private bool IsAnimationAlreadyUsedAsBool(IHmiObject selectedObject, string dynamicName, string propertyName)
    {
      IDynamicObject dynamicObject = IsAnimationAlreadyUsed(selectedObject, dynamicName, propertyName);
      if (dynamicObject != null)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Queries without building views and across all categories; the first non-null entry is
    /// returned, and null means nothing of that name and property exists on the object.
    /// </summary>
    private IDynamicObject IsAnimationAlreadyUsed(IHmiObject selectedObject, string dynamicName, string propertyName)
    {
      IDynamicObject dynamicObject = null;

      ArrayList dynamicObjectArray = GetDynamicObjectsWithoutInvoke(selectedObject, CategoryType.All, dynamicName, propertyName);

      if (dynamicObjectArray.Count == 0)
      {
        return null;
      }

      for (int i = 0; i < dynamicObjectArray.Count; i++)
      {
        dynamicObject = dynamicObjectArray[i] as IDynamicObject;

        if (dynamicObject != null)
        {
          return dynamicObject;  // at the moment a parent-child pair should exists only one time
        }
      }
      return null;
    }

    /// <summary>
    /// Builds a selector from the parent handle, dynamic name and optional property, follows the
    /// object's forward references to Dynamic objects, and wraps them with null views. It returns
    /// null instead of a list when no manager or object is available.
    /// </summary>
    private ArrayList GetDynamicObjectsWithoutInvoke(IHmiObject selectedObject, CategoryType catType, string dynamicName, string propertyName)
    {
      ArrayList returnValue = null;

      if (LoadDynamicManager(selectedObject) != null)
      {
        ArrayList properties = new ArrayList();

        // A null or empty property name leaves the list empty, so the selector then matches the
        // dynamic name on any property.
        if ((propertyName != null) && (propertyName.Length > 0))
        {
          properties.Add(propertyName);
        }

        if (selectedObject != null)
        {
          IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentTypeAndProperties(selectedObject.Handle, dynamicName, properties);
          IList forwardList = selectedObject.ForwardReferences.GetReferencingObjects(TypeResolver.Dynamic.FullName, selector, true);

          returnValue = GenerateDynamicObjectArray(forwardList, false, catType);
        }
      }

      return returnValue;
    }

    private Type DetermineTypeFromAnimationName(string animationName)
    {
      // A bare name gets the dynamics namespace, e.g. "PropertyTag" becomes
      // ".Dynamics.PropertyTag" and, in the next step,
      // "Siemens.Welrator.Hmi.Utah.Dynamics.PropertyTag".
      if (-1 == animationName.IndexOf('.'))
      {
        animationName = ".Dynamics." + animationName;
      }
      // to use a resource, we always have to use the namespace (it is even possible to use the dll-name instead of our namespace)
      if (animationName.StartsWith("."))
      {
        animationName = "Siemens.Welrator.Hmi.Utah" + animationName;
      }
      // After normalizing, the name must equal a description's FullAnimationName; a name not in
      // the repertory yields null instead of a type.
      if ((AnimationRepertory != null) && (AnimationRepertory.AnimationDescriptions.Count > 0))
      {
        foreach (AnimationDescription ad in AnimationRepertory.AnimationDescriptions)
        {
          if (ad.FullAnimationName == animationName)
          {
            return ad.AssemblyType;
          }
        }
      }
      return null;
    }
    #endregion

    #region Methods from the interface (which are then publicly available via the interface)

    /// <summary>
    /// Routes through MyDrop, so a tag source binds a PropertyTag just as a screen source fills an
    /// EventScript; modifyInViewAllowed is passed on to the event-script path.
    /// </summary>
    bool IDynamicSnapIn.CreateDynamicWithEventScript(IDataObject sourceAsIDataObject, IComponent targetAsComponent, bool overwrite, bool modifyInViewAllowed)
    {
      return MyDrop(sourceAsIDataObject, targetAsComponent, overwrite, modifyInViewAllowed);
    }

    /// <summary>
    /// Adjusts the repertory to the selected device, then lists the dynamics of the category with
    /// constructed views. A null object selects dynamics with an empty parent through the manager;
    /// otherwise the object's forward references are used. It returns null when no manager is
    /// found.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(IHmiObject selectedObject, CategoryType catType)
    {
      this.AdjustAnimationRepertoryForActualDevice();

      if (this.LoadDynamicManager(selectedObject) == null)
      {
        return null;
      }

      IList forwardList = null;

      if (null == selectedObject)
      {
        IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentAndCategoryType(HmiObjectHandle.Empty, catType);
        forwardList = dynamicManager.Select(selector);
      }
      else
      {
        IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentAndCategoryType(selectedObject.Handle, catType);
        forwardList = selectedObject.ForwardReferences.GetReferencingObjects(TypeResolver.Dynamic.FullName, selector, true);
      }

      return GenerateDynamicObjectArray(forwardList, true, catType);
    }

    /// <summary>
    /// Trigger requests are served as NativeDynamic. The configured dynamics of the object come
    /// first; for DynamicState.Disabled the animations that could still be added for selectObject
    /// are appended. Without a manager the result is an empty list rather than null.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(object selectObject, IHmiObject selectedObject, CategoryType catType, DynamicState dynamicState)
    {
      ArrayList selectedObjects = new ArrayList();
      selectedObjects.Add(selectObject);

      this.AdjustAnimationRepertoryForActualDevice();

      CategoryType tmpCatType = catType;

      if (CategoryType.Trigger == tmpCatType)
      {
        tmpCatType = CategoryType.NativeDynamic;
      }
      if (this.LoadDynamicManager(this.GetHmiObjectFromObject(selectedObject)) == null)
      {
        return new ArrayList();
      }

      IList forwardList = null;
      if (null == selectedObject)
      {
        IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentAndCategoryType(HmiObjectHandle.Empty, tmpCatType);
        forwardList = dynamicManager.Select(selector);
      }
      else
      {
        IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentAndCategoryType(selectedObject.Handle, tmpCatType);
        forwardList = selectedObject.ForwardReferences.GetReferencingObjects(TypeResolver.Dynamic.FullName, selector, true);
      }

      ArrayList dynObjectList = GenerateDynamicObjectArray(forwardList, true, tmpCatType);

      if (dynamicState == DynamicState.Disabled)
      {
        ArrayList listOfNotConfiguredDynamics = null;
        listOfNotConfiguredDynamics = GetAllNotConfiguredDynamics(selectObject, selectedObject, dynObjectList, tmpCatType);
        dynObjectList.AddRange(listOfNotConfiguredDynamics);
      }
      return dynObjectList;
    }

    /// <summary>
    /// Looks up dynamics by parent and property names through the manager and wraps them as
    /// NativeDynamic. Without a manager it returns null; with a null object it returns an empty
    /// list.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(IHmiObject selectedObject, ArrayList properties)
    {
      if (this.LoadDynamicManager(selectedObject) == null)
      {
        return null;
      }

      IList forwardList = null;

      if (null == selectedObject)
      {
        return new ArrayList();
      }

      forwardList = dynamicManager.GetHmiObjectsForParentAndProperties(selectedObject.BaseHmiObject, properties);

      return GenerateDynamicObjectArray(forwardList, true, CategoryType.NativeDynamic);
    }

    /// <summary>
    /// Single-object lookup by type and properties; createIfNotExists false means nothing is
    /// created.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(object selectedObject, string dynamicType, ArrayList properties)
    {
      return ((IDynamicSnapIn)this).GetDynamicObjects(selectedObject, null, dynamicType, properties, false);
    }


    ArrayList IDynamicSnapIn.GetDynamicObjects(IHmiObject selectedObject)
    {
      return ((IDynamicSnapIn)this).GetDynamicObjects(selectedObject, CategoryType.All);
    }

    private bool IsAnimationInDynamicObjectArray(string fullName, ArrayList oneDynamicObjectArray, out AnimationView animationView)
    {
      animationView = null;
      for (int i = 0; i < oneDynamicObjectArray.Count; i++)
      {
        DynamicObject dynObject = oneDynamicObjectArray[i] as DynamicObject;
        if (fullName == dynObject.CompleteAnimationView.ToString())
        {
          if (dynObject.State == DynamicState.Enabled || dynObject.State == DynamicState.ReadyToConfigure)
          {
            animationView = dynObject.CompleteAnimationView;
            return true;
          }
          else
          {
            return false;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Compares element types by their full names, and the first type match decides the result. Two
    /// entries that are not manually created match outright; two manually created ones match only
    /// when their complete views are IsEqual; a mixed pair never matches.
    /// </summary>
    private bool IsAnimationInDynamicObjectArrayAndEqual(DynamicObject firstDynamicObject, ArrayList oneDynamicObjectArray, out AnimationView animationView)
    {
      string firstAnimationViewElementName = firstDynamicObject.AnimationViewElement.GetType().ToString();
      animationView = null;
      for (int i = 0; i < oneDynamicObjectArray.Count; i++)
      {
        DynamicObject dynObject = oneDynamicObjectArray[i] as DynamicObject;
        if (firstAnimationViewElementName == dynObject.AnimationViewElement.GetType().ToString())
        {
          if ((firstDynamicObject.State != DynamicState.ManuallyCreated) && (dynObject.State != DynamicState.ManuallyCreated))
          {
            animationView = dynObject.CompleteAnimationView;
            return true;
          }
          if (((firstDynamicObject.State == DynamicState.ManuallyCreated) && (dynObject.State == DynamicState.ManuallyCreated)))
          {
            if (dynObject.CompleteAnimationView.IsEqual(firstDynamicObject.CompleteAnimationView))
            {
              animationView = dynObject.CompleteAnimationView;
              return true;
            }
            return false;
          }
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// True only when every secondary list holds a match; the matching views are collected in list
    /// order, and the first list without one ends the search with false.
    /// </summary>
    private bool IsAnimationForMultiSelectionAvailable(DynamicObject dynamicObject, ArrayList dynamicObjectArrays, out ArrayList allAnimationViews)
    {

      ArrayList dynamicObjectArrayOne;
      AnimationView animationView;
      allAnimationViews = new ArrayList(dynamicObjectArrays.Count);
      for (int i = 0; i < dynamicObjectArrays.Count; i++)
      {
        dynamicObjectArrayOne = dynamicObjectArrays[i] as ArrayList;
        if (IsAnimationInDynamicObjectArrayAndEqual(dynamicObject, dynamicObjectArrayOne, out animationView) == false)
        {
          return false;
        }
        allAnimationViews.Add(animationView);
      }
      return true;
    }

    /// <summary>
    /// Rebuilds the repertory through DeviceAdjustService when the device type's string form
    /// differs from the last one. Without an IDeviceProxyService it returns without recording the
    /// type, so the next call tries again.
    /// </summary>
    private void AdjustAnimationRepertoryForActualDevice(System.Type deviceType)
    {
      string newDeviceTypeAsString = deviceType.ToString();

      if (this.lastDeviceTypeString != newDeviceTypeAsString)
      {
        IDeviceProxyService deviceProxyService = this.Context.GetService(typeof(IDeviceProxyService)) as IDeviceProxyService;
        if(null == deviceProxyService)
        {
          return;
        }
        // This is a device type change, we have to adjust our animation repertoire.
        DeviceAdjustService deviceAdjustService = new DeviceAdjustService();
        // Reading the property loads the repertory first, so the adjustment always starts from a
        // loaded list.
        this.AnimationRepertory = deviceAdjustService.AdjustAnimationRepertoryList(this.AnimationRepertory, deviceType, deviceProxyService);
        this.lastDeviceTypeString = newDeviceTypeAsString;
      }
    }

    /// <summary>
    /// Uses the device type proxy of the current primary selection; it does nothing when the type
    /// service is missing or the proxy is null.
    /// </summary>
    private void AdjustAnimationRepertoryForActualDevice()
    {
      IDeviceTypeService deviceTypeService = this.Context.GetService(typeof(IDeviceTypeService)) as IDeviceTypeService;
      if (deviceTypeService != null)
      {
        object deviceTypeProxySample = deviceTypeService.GetDeviceTypeProxy(this.DetermineSelectedObject());
        if (deviceTypeProxySample != null)
        {
          this.AdjustAnimationRepertoryForActualDevice(deviceTypeProxySample.GetType());
        }
      }
    }

    private bool IsObjectInAGroup(ArrayList selectedObjects)
    {
      IHmiObject hmiObject;
      for (int i = 0; i < selectedObjects.Count; i++)
      {
        hmiObject = GetHmiObjectFromObject(selectedObjects[i]);
        if (hmiObject != null)
        {
          if (TypeResolver.ScreenItem == hmiObject.Parent.HmiType)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Main listing for the dynamics toolbox. It returns an empty list for a null or unresolvable
    /// primary object and for Trigger. The configured dynamics are filtered for availability on the
    /// primary, and the requested state decides which addable animations join them. With further
    /// objects selected, only animations shared by all of them survive, each carrying every
    /// object's view. The result is sorted by DynamicsSorting.Xml.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(object primarySelectedObject, object[] selectedObjects, CategoryType categoryType, DynamicState dynamicState)
    {
      this.AdjustAnimationRepertoryForActualDevice();

      ArrayList selObjects = new ArrayList();
      selObjects.Add(primarySelectedObject);

      if (selectedObjects != null)
      {
        for (int i = 0; i < selectedObjects.Length; i++)
        {
          selObjects.Add(selectedObjects[i]);
        }
      }

      ArrayList retObjectList;
      ArrayList dynObjectList;
      ArrayList selectedObjectsWithoutPrimary;
      DynamicObject selDynamicObject;
      // if during selection for each selected object there already is a dynamic with same name which can be configured by the common configurator (could be a different type and property)
      DynamicState dynState = dynamicState;
      retObjectList = new ArrayList();
      dynObjectList = new ArrayList();
      selectedObjectsWithoutPrimary = new ArrayList();
      selDynamicObject = null;
      IHmiObject selectedObject = null;
      if (this.LoadDynamicManager(this.GetHmiObjectFromObject(primarySelectedObject)) == null)
      {
        return new ArrayList();
      }

      if (primarySelectedObject == null)
      {
        return dynObjectList;
      }

      if (CategoryType.Trigger == categoryType)
      {
        return dynObjectList;
      }

      if ((selectedObjects != null) && (selectedObjects.Length != 0))
      {
        for (int i = 0; i < selectedObjects.Length; i++)
        {
          // Exclusion uses reference comparison, so the primary is left out even when it appears
          // in the array; other duplicates stay in.
          if (primarySelectedObject != selectedObjects[i])
          {
            selectedObjectsWithoutPrimary.Add(selectedObjects[i]);
          }
        }
      }

      selectedObject = this.GetHmiObjectFromObject(primarySelectedObject);
      if (null == selectedObject)
      {
        return new ArrayList();
      }

      IHmiObjectMemberSelector selector = dynamicManager.GetSelectorForParentAndCategoryType(selectedObject.Handle, categoryType);
      IList forwardList = selectedObject.ForwardReferences.GetReferencingObjects(TypeResolver.Dynamic.FullName, selector, true);
      dynObjectList = GenerateDynamicObjectArray(forwardList, true, categoryType, primarySelectedObject);

      // A multi-selection forces Disabled whatever was requested, so every object's list covers
      // both configured and addable animations before they are intersected.
      if (0 != selectedObjectsWithoutPrimary.Count)
      {
        dynState = DynamicState.Disabled;
      }

      ArrayList listOfNotConfiguredDynamics = null;
      switch (dynState)
      {
        case DynamicState.Disabled:
          listOfNotConfiguredDynamics = GetAllNotConfiguredDynamics(primarySelectedObject, selectedObject, dynObjectList, categoryType);
          dynObjectList.AddRange(listOfNotConfiguredDynamics);
          break;
        // ReadyToConfigure keeps only the animations that could still be added.
        case DynamicState.ReadyToConfigure:
          listOfNotConfiguredDynamics = GetAllNotConfiguredDynamics(primarySelectedObject, selectedObject, dynObjectList, categoryType);
          dynObjectList.Clear();
          dynObjectList.AddRange(listOfNotConfiguredDynamics);
          break;
        // Configured drops entries that are not Enabled and appends the addable ones. The addable
        // list was computed before the removal, so a removed entry still counts as configured and
        // is not offered again.
        case DynamicState.Configured:
          listOfNotConfiguredDynamics = GetAllNotConfiguredDynamics(primarySelectedObject, selectedObject, dynObjectList, categoryType);
          int j = dynObjectList.Count - 1;
          // Walks backwards so removals do not shift unvisited entries: with three entries, j is 2
          // and the indices visited are 2, 1 and 0.
          for (int i = 0; i <= j; i++)
          {
            if ((dynObjectList[j - i] as DynamicObject).State != DynamicState.Enabled)
            {
              dynObjectList.RemoveAt(j-i);
            }
          }
          dynObjectList.AddRange(listOfNotConfiguredDynamics);
          break;
        case DynamicState.ManuallyCreated:
          break;
        case DynamicState.NotDefined:
          break;
        case DynamicState.UndefinedForMultiSelection:
          break;
      }
      if (0 != selectedObjectsWithoutPrimary.Count)
      {
        ArrayList dynamicsForSelectedObjects = new ArrayList(selectedObjectsWithoutPrimary.Count);
        for (int i = 0; i < selectedObjectsWithoutPrimary.Count; i++)
        {
          // The recursive call passes no further selection and Disabled, so each secondary object
          // contributes its full list of configured and addable animations.
          dynamicsForSelectedObjects.Add(((IDynamicSnapIn)this).GetDynamicObjects(selectedObjectsWithoutPrimary[i], (object[])null, categoryType, DynamicState.Disabled));
        }

        ArrayList allAnimationViews;
        for (int i = 0; i < dynObjectList.Count; i++)
        {
          // Primary entries without a match in every secondary list are dropped; matching ones
          // gain each secondary's view as an extra element.
          if (IsAnimationForMultiSelectionAvailable((dynObjectList[i] as DynamicObject), dynamicsForSelectedObjects, out allAnimationViews))
          {
            selDynamicObject = dynObjectList[i] as DynamicObject;
            for (int j = 0; j < allAnimationViews.Count; j++)
            {

              selDynamicObject.AddAnimationViewElement(allAnimationViews[j] as AnimationView);
            }
            retObjectList.Add(selDynamicObject);
          }
        }
      }
      else
      {
        retObjectList = dynObjectList;
      }
      return this.SortAccordingSortingDirective(retObjectList);
    }

    /// <summary>
    /// Loaded on first read from ConfigsPath\Dynamics\DynamicsSorting.Xml. The Name attribute of
    /// each "Dynamic" child of the root is taken in document order, and other elements or a missing
    /// Name are skipped. When loading fails, the empty list stays cached, so the file is not read
    /// again.
    /// </summary>
    private ArrayList DynamicSortingList
    {
      get
      {
        if (dynamicSortingList != null)
        {
          return dynamicSortingList;
        }

        if (dynamicSortingList == null)
        {
          dynamicSortingList = new ArrayList();
        }
        IConfiguration config = this.Context.GetService(typeof(IConfiguration)) as IConfiguration;
        if (null != config)
        {
          string filePath = config.GetSubdirectory("ConfigsPath") + "\\Dynamics\\DynamicsSorting.Xml";
          XmlDocument doc = new XmlDocument();
          if (doc != null)
          {
            try
            {
              doc.Load(filePath);
            }
            catch (Exception)
            {
              return dynamicSortingList;  // in this case ($Install$\Configs\Dynamics\DynamicsSorting.Xml not found) we will use a hard coded sorting. 
            }
            XmlNode root = doc.DocumentElement;
            int numChildren = root.ChildNodes.Count;

            for (int i = 0; i < numChildren; i++)
            {
              XmlNode childItem = root.ChildNodes[i];
              if (childItem.Name == "Dynamic")
              {
                XmlNode childValue = childItem.Attributes.GetNamedItem("Name");
                if (childValue != null)
                {
                  string name = childValue.Value;
                  this.dynamicSortingList.Add(name);
                }
              }
            }
          }
        }
        return dynamicSortingList;
      }
    }

    /// <summary>
    /// Moves items into the configured order and appends the rest in their original order; the
    /// input list is emptied of the moved items. With order [B, A] and input [A1, C, B1, A2], the
    /// result is [B1, A1, C, A2]: only the first item per name is moved.
    /// </summary>
    private ArrayList SortAccordingSortingDirective(ArrayList listToSort)
    {
      ArrayList dynamicSortingList = this.DynamicSortingList;
      ArrayList sortedList = new ArrayList();
      for (int i = 0; i < dynamicSortingList.Count; i++)
      {
        string nextName = (string)dynamicSortingList[i];
        for (int j = 0; j < listToSort.Count; j++)
        {
          DynamicObject dynObj = listToSort[j] as DynamicObject;
          if (dynObj != null)
          {
            // ToString of a Type gives its full name, so the sorting file must list full type
            // names.
            string name = dynObj.CompleteAnimationView.GetType().ToString();
            if (nextName == name)
            {
              sortedList.Add(listToSort[j]);
              listToSort.RemoveAt(j);
              break;
            }
          }
        }
      }
      for (int i = 0; i < listToSort.Count; i++)
      {
        sortedList.Add(listToSort[i]);
      }
      return sortedList;
    }

    /// <summary>
    /// Multi-selection for EventScript. All existing function lists must agree, and where some
    /// objects lack a script, the existing list must compare equal to none. The primary's list must
    /// then equal the common one; any mismatch gives an empty list. Without createIfNotExists the
    /// primary must already own a script; the secondaries' views are attached to it, and missing
    /// ones are created.
    /// </summary>
    private ArrayList GetObjectsTypeEvent(ArrayList dynamicObjectArrayPrimary, object primarySelectedObject, ArrayList selectedObjectsWithoutPrimary, string dynamicType, ArrayList properties, bool createIfNotExists, Type objectClass)
    {
      DynamicObject dob = null;
      IHmiObject selectedObject = null;
      ArrayList dynamicObjectDataList = new ArrayList(selectedObjectsWithoutPrimary.Count);
      for (int i = 0; i < selectedObjectsWithoutPrimary.Count; i++)
      {
        selectedObject = this.GetHmiObjectFromObject(selectedObjectsWithoutPrimary[i]);
        if (null == selectedObject)
        {
          // One unresolvable secondary object aborts the whole request with an empty list.
          return new ArrayList();
        }
        IList forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(selectedObject, objectClass.FullName, properties);
        ArrayList dynamicObjects = GenerateDynamicObjectArray(forwardList, true, CategoryType.NativeDynamic);

        if (0 == dynamicObjects.Count)
        {
          dynamicObjectDataList.Add(new DynamicObjectData(selectedObject, null));
        }
        else
        {
          DynamicObject dynamicObject = dynamicObjects[0] as DynamicObject;
          dynamicObjectDataList.Add(new DynamicObjectData(selectedObject, dynamicObject));	// only the first element is taken, but at the moment there should be only one dynamicObject per type and dynamic exists
        }
      }
      bool funcNull = false;
      IFunctionList commonFunctionList = null;
      for (int i = 0; i < selectedObjectsWithoutPrimary.Count; i++)
      {
        DynamicObjectData obj = dynamicObjectDataList[i] as DynamicObjectData;
        IFunctionList functionList = null;
        if (null != obj.dynamicObject)
        {
          HmiObjectHandle hmiFuncList = obj.dynamicObject.AnimationViewElement.FunctionList;
          functionList = hmiFuncList.GetHmiObject(Context) as IFunctionList;
        }
        // A missing dynamic or function list counts as an empty list, so other lists must compare
        // equal to null for the selection to be accepted.
        if ((null == obj.dynamicObject) || (null == functionList))
        {
          // only one existing functionlist with empty entries, so ok (=all the others have to be create new or have to have the same functionlist
          funcNull = true;
        }
        else if (null == commonFunctionList)
        {
          commonFunctionList = functionList;
          if (funcNull)
          {
            if (false == commonFunctionList.CompareFunctionList(null))
            {
              // not all empty
              return new ArrayList();
            }
          }
        }
        else
        {
          if (false == commonFunctionList.CompareFunctionList(functionList))
          {
            // not all empty
            return new ArrayList();
          }
        }
      }

      if (dynamicObjectArrayPrimary.Count == 0)
      {
        if (false == funcNull)
        {
          if (false == commonFunctionList.CompareFunctionList(null))
          {
            // not all empty
            return new ArrayList();
          }
        }
      }
      else
      {
        // The primary's function list must equal the common list (commonFunctionList, which may be
        // null when all the others are empty).
        dob = dynamicObjectArrayPrimary[0] as DynamicObject;
        // The primary's list must match commonFunctionList, which stays null when every secondary
        // object lacks a list.
        if (false == (dob.AnimationViewElement.FunctionList.GetHmiObject(this.Context) as IFunctionList).CompareFunctionList(commonFunctionList))
        {
          return new ArrayList();
        }
      }
      if (false == createIfNotExists)
      {
        if (0 == dynamicObjectArrayPrimary.Count)
        {
          return new ArrayList();
        }
        dob = dynamicObjectArrayPrimary[0] as DynamicObject;
        for (int i = 0; i < selectedObjectsWithoutPrimary.Count; i++)
        {
          DynamicObjectData ddo = dynamicObjectDataList[i] as DynamicObjectData;
          AnimationView av = null;
          if (null == ddo.dynamicObject)
          {
            // Passing an IHmiObject picks the IAnimationView overload of CreateNewDynamic, which
            // builds a view for the secondary object from the manager and its handle.
            av = ((IDynamicSnapIn)this).CreateNewDynamic(ddo.hmiObject, dynamicType, properties[0] as string) as AnimationView;
          }
          else
          {
            av = ddo.dynamicObject.CompleteAnimationView;
          }
          dob.AddAnimationViewElement(av);
        }
        dynamicObjectDataList.Clear();
        dynamicObjectDataList.Add(dob);
        return dynamicObjectDataList;
      }
      if (0 == dynamicObjectArrayPrimary.Count)
      {
        // Passing the primary as object picks the IDynamicObject overload, so the primary gets a
        // wrapped DynamicObject to which the views can be added.
        dob = ((IDynamicSnapIn)this).CreateNewDynamic(primarySelectedObject, dynamicType, properties[0] as string) as DynamicObject;
      }
      else
      {
        dob = dynamicObjectArrayPrimary[0] as DynamicObject;
      }

      for (int i = 0; i < selectedObjectsWithoutPrimary.Count; i++)
      {
        DynamicObjectData ddo = dynamicObjectDataList[i] as DynamicObjectData;
        if (null == ddo.dynamicObject)
        {
          AnimationView av = ((IDynamicSnapIn)this).CreateNewDynamic(ddo.hmiObject, dynamicType, properties[0] as string) as AnimationView;
          dob.AddAnimationViewElement(av);
        }
        else
        {
          dob.AddAnimationViewElement(ddo.dynamicObject.CompleteAnimationView);
        }
      }
      dynamicObjectDataList.Clear();
      dynamicObjectDataList.Add(dob);
      return dynamicObjectDataList;
    }

    private bool IsRelevant(HmiObjectHandle hmiFunctionList)
    {
      if (HmiObjectHandle.Empty == hmiFunctionList)
      {
        return false;
      }
      IFunctionList funclist = (IFunctionList)ManagerHost[TypeResolver.FunctionList].GetHmiObject(hmiFunctionList.Id);
      if ((null != funclist) && (funclist.NumberOfFunctionListEntries > 0))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Main lookup by dynamic type and properties. It resolves the primary object and requires a
    /// tag manager for PropertyTag; names outside the repertory give an empty list. A single
    /// property goes through the soft-key pairing logic, with a plain query as fallback. With
    /// further objects selected, the result depends on the type: PropertyTags are merged,
    /// EventScripts are compared, and other types are created only when nowhere present. With one
    /// object, a missing dynamic is created when createIfNotExists is set.
    /// </summary>
    ArrayList IDynamicSnapIn.GetDynamicObjects(object primarySelectedObject, object[] selectedObjects, string dynamicType, ArrayList properties, bool createIfNotExists)
    {
      this.AdjustAnimationRepertoryForActualDevice();

      ArrayList selObjects = new ArrayList();

      bool isPropertyTag = false;
      IHmiObject obj = null;

      if (primarySelectedObject is IComponent)
      {
        IUtahSite utahSite = (primarySelectedObject as IComponent).Site as IUtahSite;
        if (utahSite != null)
        {
          obj = utahSite.HmiObject;
        }
      }
      else if (primarySelectedObject is IHmiObject)
      {
        obj = primarySelectedObject as IHmiObject;
      }
      if (this.LoadDynamicManager(obj) == null)
      {
        return null;
      }

      // A project whose host has no tag manager cannot bind tags, so PropertyTag requests end here
      // with an empty list.
      if (dynamicType == "PropertyTag" && obj != null)
      {
        if (obj.ManagerHost[TypeResolver.Tag] == null)
        {
          return new ArrayList();
        }
      }

      if (primarySelectedObject == null)
      {
        return new ArrayList();
      }

      Type t = DetermineTypeFromAnimationName(dynamicType);
      if (t == null)
      {
        return new ArrayList();
      }
      if ("Siemens.Welrator.Hmi.Utah.Dynamics.PropertyTag" == t.FullName)
      {
        isPropertyTag = true;
      }
      // For PropertyTag, every selected component must expose properties[0] marked Dynamic true;
      // selected items that are not components are not checked.
      if (null != selectedObjects)
      {
        if ("Siemens.Welrator.Hmi.Utah.Dynamics.PropertyTag" == t.FullName)
        {
          for (int i = 0; i < selectedObjects.Length; i++)
          {
            IComponent attribComp = selectedObjects[i] as IComponent;
            if (null != attribComp)
            {
              PropertyDescriptor attrib = TypeDescriptor.GetProperties(attribComp)[properties[0].ToString()];
              if (null == attrib)
              {
                return new ArrayList();
              }
              DynamicAttribute dynatt = attrib.Attributes[typeof(Siemens.Welrator.Hmi.Utah.Common.Base.DynamicAttribute)] as DynamicAttribute;

              if ((dynatt == null) || (false == dynatt.Dynamic))
              {
                return new ArrayList();
              }
            }
          }
        }
      }

      IHmiObject selectedObject = this.GetHmiObjectFromObject(primarySelectedObject);
      if (null == selectedObject)
      {
        return new ArrayList();
      }
      if ((null != selectedObjects) && (0 != selectedObjects.Length))
      {
        for (int i = 0; i < selectedObjects.Length; i++)
        {
          if (primarySelectedObject != selectedObjects[i])
          {
            selObjects.Add(selectedObjects[i]);
          }
        }
      }
      ArrayList dynamicObjectArray = new ArrayList();
      IList forwardList = null;
      IHmiObject selectedObjectFromParent = null;
      ArrayList removingProperties = null;
      bool useNormalEnvironment = true;
      // With exactly one property, a HotKeySoftKey decides the source. A complementary object with
      // a dynamic supplies its dynamic for the complementary event. With UseEmptyGrid, or with
      // MustBeDisabled when there is no complementary object, the manager's reusable dynamic is
      // used instead. Otherwise the object's own dynamics are queried.
      if (1 == properties.Count)
      {
        using (HotKeySoftKey hotkey = new HotKeySoftKey(selectedObject, properties[0].ToString(), t.FullName, this.dynamicManager))
        {
          selectedObjectFromParent = hotkey.ComplementaryObject;
          if (null != selectedObjectFromParent)
          {
            if (null != hotkey.DynamicObjectOfComplementaryObject)
            {
              removingProperties = new ArrayList();
              removingProperties.Add(hotkey.EventNameOfComplementaryObject);
              forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(selectedObjectFromParent, t.FullName, removingProperties);
            }
            else if (hotkey.UseEmptyGrid)
            {
              IHmiDynamic reusableDynamic = (IHmiDynamic)dynamicManager.GetReusableDynamic();
              forwardList = new ArrayList(1);
              forwardList.Add(reusableDynamic);
            }
          }
          else
          {
            if (hotkey.MustBeDisabled)
            {
              IHmiDynamic reusableDynamic = (IHmiDynamic)dynamicManager.GetReusableDynamic();
              forwardList = new ArrayList(1);
              forwardList.Add(reusableDynamic);
            }
            else
            {
              forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(selectedObject, t.FullName, properties);
            }
          }
          useNormalEnvironment = !hotkey.MustBeDisabled;
          if (0 == dynamicObjectArray.Count)
          {
            dynamicObjectArray = GenerateDynamicObjectArray(forwardList, true, CategoryType.NativeDynamic);
          }
          // When the dynamic comes from the complementary object, its temporary modify flag
          // reflects MustBeDisabled, and only when exactly one dynamic was found.
          if (null != selectedObjectFromParent)
          {
            if (1 == dynamicObjectArray.Count)
            {
              (dynamicObjectArray[0] as DynamicObject).CompleteAnimationView.DynamicModifyingEnabledTemporary = useNormalEnvironment;
            }
          }
        }
      }
      // Fallback query on the object's own dynamics, used when nothing was found above or when
      // more than one property was requested.
      if ((null != dynamicObjectArray) && (0 == dynamicObjectArray.Count))
      {
        forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(selectedObject, t.FullName, properties);
        dynamicObjectArray = GenerateDynamicObjectArray(forwardList, true, CategoryType.NativeDynamic);
      }
      if (0 != selObjects.Count)
      {
        IHmiObject otherHmiObject = null;
        DynamicObject primaryDynObject = null;

        if (isPropertyTag)
        {
          if (0 == dynamicObjectArray.Count)
          {
            primaryDynObject = ((IDynamicSnapIn)this).CreateNewDynamic(primarySelectedObject, t.FullName, properties[0] as string) as DynamicObject;
          }
          else
          {
            primaryDynObject = dynamicObjectArray[0] as DynamicObject;
          }
          // Each secondary object supplies its existing PropertyTag, or gets a new one, and its
          // view is attached to the primary's DynamicObject.
          for (int i = 0; i < selObjects.Count; i++)
          {
            otherHmiObject = GetHmiObjectFromObject(selObjects[i]);
            if (otherHmiObject == null)
            {
              return new ArrayList();
            }
            forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(otherHmiObject, t.FullName, properties);
            dynamicObjectArray = GenerateDynamicObjectArray(forwardList, true, CategoryType.NativeDynamic);
            DynamicObject otherDynObject;
            if (0 == dynamicObjectArray.Count)
            {
              otherDynObject = ((IDynamicSnapIn)this).CreateNewDynamic(selObjects[i], t.FullName, properties[0] as string) as DynamicObject;
            }
            else
            {
              otherDynObject = dynamicObjectArray[0] as DynamicObject;
            }
            primaryDynObject.AddAnimationViewElement(otherDynObject.CompleteAnimationView);
          }
          dynamicObjectArray.Clear();
          dynamicObjectArray.Add(primaryDynObject);
          return dynamicObjectArray;
        }
        else if ("Siemens.Welrator.Hmi.Utah.Dynamics.EventScript" == t.FullName)
        {
          return GetObjectsTypeEvent(dynamicObjectArray, primarySelectedObject, selObjects, t.FullName, properties, createIfNotExists, t);
        }
        else
        {
          // every object has to be there, no other possibility
          if (0 != dynamicObjectArray.Count)
          {
            return new ArrayList();
          }
          for (int i = 0; i < selObjects.Count; i++)
          {
            otherHmiObject = GetHmiObjectFromObject(selObjects[i]);
            if (null == otherHmiObject)
            {
              return new ArrayList();
            }
            if ((null != otherHmiObject) && (true == IsAnimationAlreadyUsedAsBool(otherHmiObject, t.FullName, properties[0] as string)))
            {
              return new ArrayList();
            }
          }
          if (!createIfNotExists)
          {
            return new ArrayList();
          }
          primaryDynObject = ((IDynamicSnapIn)this).CreateNewDynamic(primarySelectedObject, t.FullName, properties[0] as string) as DynamicObject;
          for (int i = 0; i < selObjects.Count; i++)
          {
            DynamicObject otherDynObject = ((IDynamicSnapIn)this).CreateNewDynamic(selObjects[i], t.FullName, properties[0] as string) as DynamicObject;
            primaryDynObject.AddAnimationViewElement(otherDynObject.CompleteAnimationView);
          }
          dynamicObjectArray.Add(primaryDynObject);
          primaryDynObject.CompleteAnimationView.allAnimationViewElementsForTest = primaryDynObject.AllAnimationViewElements;
          return dynamicObjectArray;
        }
      }
      else
      {
        if (dynamicObjectArray == null)
        {
          dynamicObjectArray = new ArrayList();
        }
        // Single selection creates the dynamic only when asked to and none exists; the object
        // overload returns a wrapped DynamicObject.
        if (createIfNotExists)
        {
          if (0 == dynamicObjectArray.Count)
          {
            // only then: kind of copy'n'paste mechanism
            dynamicObjectArray.Add(((IDynamicSnapIn)this).CreateNewDynamic(primarySelectedObject, t.FullName, properties[0] as string));
          }
        }
      }
      return dynamicObjectArray;
    }

    /// <summary>
    /// Returns null for an unknown internal ID, a null object, or an object that already has this
    /// animation on any property; otherwise it creates and stores a new dynamic.
    /// </summary>
    IDynamicObject IDynamicSnapIn.CreateNewDynamic(IHmiObject selectedObject, string animationDescriptionInternalID)
    {
      AnimationDescription animationDescription = GetAnimationDescription(animationDescriptionInternalID);

      if (animationDescription != null)
      {
        if (selectedObject == null)
        {
          return null; 
        }

        if (IsAnimationAlreadyUsed(selectedObject, animationDescription))
        {
          return null;
        }

        return CreateNewDynamic(selectedObject, animationDescription);
      }
      return null;
    }

    /// <summary>
    /// Builds the view through the IHmiObject overload and names it after the property. It then
    /// takes the control type, category and ID from the repertory entry whose full name is the
    /// EventScript type, whatever dynamicName was, and returns null when that entry is missing.
    /// </summary>
    IDynamicObject IDynamicSnapIn.CreateNewDynamic(object selectedObject, string dynamicName, string propertyName)
    {
      if (this.GetHmiObjectFromObject(selectedObject) == null)
      {
        return null;
      }

      AnimationView av = (AnimationView)((IDynamicSnapIn)this).CreateNewDynamic(this.GetHmiObjectFromObject(selectedObject), dynamicName, propertyName);
      av.DynamicName = propertyName;

      ArrayList animationDescriptions = this.AnimationRepertory.AnimationDescriptions;
      AnimationDescription animDesc = null;
      bool gotIt = false;
      foreach (AnimationDescription animDescLoc in animationDescriptions)
      {
        if (animDescLoc.FullAnimationName == "Siemens.Welrator.Hmi.Utah.Dynamics.EventScript")
        {
          gotIt = true;
          animDesc = animDescLoc;
          break;
        }
      }

      IDynamicObject dynObj = null;

      if (gotIt)
      {
        dynObj = new DynamicObject(av, av.DynamicName, animDesc.UserControlType, animDesc.Category, animDesc.InternalID);
      }
      return dynObj;
    }

    /// <summary>
    /// Builds a view of the resolved type and initializes it against the manager, the object's
    /// handle, the full type name and the one property; unlike CreateNewDynamicInDataBase, this
    /// method itself calls no CreateHmiObject on the manager.
    /// </summary>
    IAnimationView IDynamicSnapIn.CreateNewDynamic(IHmiObject selectedObject, string dynamicName, string propertyName)
    {
      if (LoadDynamicManager(selectedObject) == null)
      {
        return null;
      }
      Type t = DetermineTypeFromAnimationName(dynamicName);
      AnimationView av = (AnimationView)t.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null);
      av.Initialize(dynamicManager, selectedObject.Handle, t.FullName, new string[1] { propertyName });

      return av;
    }

    /// <summary>
    /// With checkExisting set, an existing dynamic on the same property blocks creation. Either
    /// way, the changed notice carries the found or newly created dynamic, or null, while the
    /// returned view is null when nothing was created.
    /// </summary>
    IAnimationView IDynamicSnapIn.CreateNewDynamic(IHmiObject selectedObject, string dynamicName, string propertyName, bool checkExisting)
    {
      IAnimationView av = null;
      IDynamicObject dynObj = null;
      bool creationAllowed = true;

      Type t = DetermineTypeFromAnimationName(dynamicName);

      if (checkExisting)
      {
        dynObj = IsAnimationAlreadyUsed(selectedObject, t.FullName, propertyName);
        if (dynObj != null)
        {
          creationAllowed = false;
        }
      }

      if (creationAllowed)
      {
        av = ((IDynamicSnapIn)this).CreateNewDynamic(selectedObject, dynamicName, propertyName);
        dynObj = IsAnimationAlreadyUsed(selectedObject, t.FullName, propertyName);
      }
      dynamicChangedService.FireDynamicChanged(dynObj);
      return av;
    }

    /// <summary>
    /// Stores a new HmiDynamic of the resolved type under the object, or under "Dynamics\\" for a
    /// null object, and sets its parent property. The new view is initialized from that stored
    /// dynamic and then against the manager, handle, type and properties. When creation fails, the
    /// property slot stays null.
    /// </summary>
    IAnimationView IDynamicSnapIn.CreateNewDynamicInDataBase(IHmiObject selectedObject, string dynamicName, string propertyName)
    {
      if (LoadDynamicManager(selectedObject) == null)
      {
        return null;
      }
      Type t = DetermineTypeFromAnimationName(dynamicName);
      AnimationView av = (AnimationView)t.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null);

      HmiDynamic hmiDynamic = null;
      if (null != selectedObject)
      {
        IHmiObject hmiDyn = dynamicManager.CreateHmiObject(selectedObject.Handle, t.FullName);
        if (hmiDyn != null)
        {
          hmiDynamic = hmiDyn.BaseHmiObject as HmiDynamic;
        }
      }
      else
      {
        IHmiObject hmiDyn = dynamicManager.CreateHmiObject("Dynamics\\");
        if (hmiDyn != null)
        {
          hmiDynamic = hmiDyn.BaseHmiObject as HmiDynamic;
        }
      }
      string[] properties = new string[1];
      if (null != hmiDynamic)
      {
        properties[0] = propertyName;
        hmiDynamic.ParentProperties = properties;
      }
      av.Initialize(hmiDynamic, false);
      av.Initialize(dynamicManager, (null != selectedObject) ? selectedObject.Handle : HmiObjectHandle.Empty, t.FullName, properties);
      return av;
    }

    /// <summary>
    /// Deletes every EventScript dynamic the object has for the given event property; nothing
    /// happens when the query returns null.
    /// </summary>
    private void DeleteEvent(HmiObjectHandle hmiObjectHandle, string property)
    {
      ArrayList properties = new ArrayList(1);
      properties.Add(property);
      IList forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(hmiObjectHandle.GetHmiObject(Context), "Siemens.Welrator.Hmi.Utah.Dynamics.EventScript", properties);
      int number = 0;
      if (null != forwardList)
      {
        number = forwardList.Count;
      }
      for (int i = 0; i < number; i++)
      {
        IHmiObject ho = forwardList[i] as IHmiObject;

        HmiDynamic hmiDynamic = null;
        if (ho != null)
        {
          hmiDynamic = ho.BaseHmiObject as HmiDynamic;
        }
        if (null != hmiDynamic)
        {
          hmiDynamic.Delete();
        }
      }
    }

    /// <summary>
    /// Creates an Enabled EventScript for the event with modifying switched off, a new function
    /// list, one entry at position 0 calling the system function, and one parameter at position 0
    /// holding parameterHandle. It then announces FunctionListChanged for the object, and returns
    /// false only when the dynamic could not be created.
    /// </summary>
    private bool CreateDynamicWithFunctionList(HmiObjectHandle hmiObjectHandle, HmiObjectHandle parameterHandle, string property, Guid function)
    {
      Hashtable tableProperty = new Hashtable();
      tableProperty.Add("HmiSubType", "Siemens.Welrator.Hmi.Utah.Dynamics.EventScript");
      tableProperty.Add("DynamicType", CategoryType.Event);
      tableProperty.Add("DynamicState", "Enabled");
      tableProperty.Add("DynamicModifyingEnabled",false);
      IHmiObject ho = dynamicManager.CreateHmiObject(hmiObjectHandle, "Siemens.Welrator.Hmi.Utah.Dynamics.EventScript", tableProperty);

      if (null != ho)
      {
        HmiDynamic hmiDynamic = ho.BaseHmiObject as HmiDynamic;

        IPropertyTable hmiDynProp = hmiDynamic;
        hmiDynamic.Valid = true;
        string[] properties = new string[1];
        properties[0] = property;
        hmiDynamic.ParentProperties = properties;

        IManagerHost mh = hmiDynamic.Context.GetService(typeof(IManagerHost)) as IManagerHost;
        IFunctionList funclist = (IFunctionList)mh[TypeResolver.FunctionList].CreateHmiObject(hmiDynamic.Handle, string.Empty);

        // The function list is linked through the "HmiFunctionList" key of the dynamic's property
        // table, the same key IsFunctionProjected reads back.
        hmiDynProp["HmiFunctionList"] = (funclist as IHmiObject).Handle;

        IHmiObjects functionListEntryManager = mh[TypeResolver.FunctionListEntry];
        Hashtable entryProperties = new Hashtable();
        ISystemFunctionManager systemFunctionManager = mh[TypeResolver.SystemFunction] as ISystemFunctionManager;
        entryProperties.Add("Function", systemFunctionManager.GetOrCreateHmiObject(function).Handle);

        entryProperties.Add("Position", 0);
        IFunctionListEntry functionListEntry = functionListEntryManager.CreateHmiObject(((IHmiObject)funclist).Handle, string.Empty, entryProperties) as IFunctionListEntry;

        IHmiObjects parameterInstanceManager = mh[TypeResolver.ParameterInstance];
        Hashtable parameterProperties = new Hashtable();
        parameterProperties.Add("HmiObjectValue", parameterHandle);
        parameterProperties.Add("NativeValue", null);
        parameterProperties.Add("Position", 0);
        parameterInstanceManager.CreateHmiObject(((IHmiObject)functionListEntry).Handle, "", parameterProperties);
        iDynamicChangedService.FireDynamicEventListChanged((int)DynamicEvent.FunctionListChanged, hmiObjectHandle);
        return true;
      }
      return false;
    }

    /// <summary>
    /// True when an EventScript on this event has exactly one entry calling the given function with
    /// exactly one parameter equal to parameterHandle. Dynamics with zero or several entries are
    /// passed over, but a single entry calling another function ends the search with false.
    /// </summary>
    private bool IsFunctionProjected(HmiObjectHandle hmiObjectHandle, HmiObjectHandle parameterHandle, string property, Guid function)
    {
      ArrayList properties = new ArrayList(1);
      properties.Add(property);
      IList forwardList = dynamicManager.GetHmiObjectsForParentTypeAndProperties(hmiObjectHandle.GetHmiObject(Context), "Siemens.Welrator.Hmi.Utah.Dynamics.EventScript", properties);
      int number = 0;
      if (null != forwardList)
      {
        number = forwardList.Count;
      }
      for (int i = 0; i < number; i++)
      {
        IHmiObject ho = forwardList[i] as IHmiObject;
        HmiDynamic hmiDynamic = null;
        if (ho != null)
        {
          hmiDynamic = ho.BaseHmiObject as HmiDynamic;
        }
        if (null != hmiDynamic)
        {
          HmiObjectHandle hmiFuncList = (HmiObjectHandle)((IPropertyTable)hmiDynamic)["HmiFunctionList"];

          IManagerHost mh = hmiDynamic.Context.GetService(typeof(IManagerHost)) as IManagerHost;
          IHmiObjects functionListManager = mh[UtahTypeResolver.Resolve(".Scripting.HmiFunctionList")];
          IHmiObject functionListObject = functionListManager.GetHmiObject(hmiFuncList.Id);
          IList entries = (functionListObject as IFunctionList).FunctionListEntryObjects();

          if (1 == entries.Count)
          {
            IFunctionListEntry entry = entries[0] as IFunctionListEntry;
            if (entry.Function.Id != function)
            {
              return false;
            }
            IList paramList = entry.ParameterInstances2;
            if (1 == paramList.Count)
            {
              IParameterInstance pi = (IParameterInstance)paramList[0];
              if (parameterHandle == pi.HmiObjectValue)
              {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// When both the key-down and key-up scripts of the function key already call the button
    /// functions with this button, nothing changes. Otherwise both event scripts are deleted; a
    /// null button leaves them empty and raises TriggerTablechanged, and any other button gets
    /// fresh scripts pointing at it. It returns true in every case.
    /// </summary>
    bool IDynamicSnapIn.AssignFunctionKeyToButton(IComponent functionKey, IHmiObject button)
    {
      // delete all functions in functionKey for OnKeyDown and OnKeyUp and "install" a new one, referencing the button
      string downStr = "OnKeyDown";
      string upStr = "OnKeyUp";
      Guid callButtonKeyDownFunction = new Guid("EE5B8808-8ED1-4E16-885B-61BD1A07F157");
      Guid callButtonKeyUpFunction = new Guid("F101FD67-A5C7-4288-94FD-D77A9C4C8ED1");

      IHmiObject functionKeyObject = this.GetHmiObjectFromObject(functionKey);
      this.LoadDynamicManager(functionKeyObject);

      if ((null != button) &&
          (false != IsFunctionProjected(functionKeyObject.Handle, button.Handle,
          downStr, callButtonKeyDownFunction)) && (false != IsFunctionProjected(functionKeyObject.Handle, button.Handle, upStr, callButtonKeyUpFunction)))
      {
        return true;
      }

      this.DeleteEvent(functionKeyObject.Handle, downStr);
      this.DeleteEvent(functionKeyObject.Handle, upStr);
      if (null == button)
      {
        iDynamicChangedService.FireDynamicEventListChanged((int)DynamicEvent.TriggerTablechanged, functionKeyObject.Handle);
        return true;
      }
      this.CreateDynamicWithFunctionList(functionKeyObject.Handle, button.Handle, downStr, callButtonKeyDownFunction);
      this.CreateDynamicWithFunctionList(functionKeyObject.Handle, button.Handle, upStr, callButtonKeyUpFunction);
      return true;
    }

    /// <summary>
    /// Checks the Activates list of the system function whose GUID it names screenChangeFunction.
    /// The group splits at its first dot: "GraphXItem.Bar" gives type "GraphXItem" and subtype
    /// "Bar". An activation matches when its trimmed type equals the group's, ignoring case, and
    /// its subtype is empty or contains "BAR", and its event type is empty or contains the
    /// uppercased event, e.g. "ONCLICK".
    /// </summary>
    bool IDynamicSnapIn.IsEventValidOnFunctionKey(string scriptEventGroupString, string defaultEventName)
    {
      bool retValue = false;

      Guid screenChangeFunction = new Guid("BEC8F1E5-2AB1-45F6-AD91-1D37C469EB91");
      ISystemFunctionManager sysMgr = ManagerHost[TypeResolver.SystemFunction] as ISystemFunctionManager;
      ISystemFunction sysFunc = null;
      if (sysMgr != null)
      {
        sysFunc = sysMgr.GetOrCreateHmiObject(screenChangeFunction) as ISystemFunction;
      }
      if (sysFunc != null &&
          scriptEventGroupString != null && scriptEventGroupString.Length > 0 &&
          defaultEventName != null && defaultEventName.Length > 0)
      {
        // scriptEventGroupString may look like this: ObjectType[.Subtype] SubType eg
        // "WebScreenItem WebButton" = ObjectType WebScreenItem, Subtype WebButton
        // "GraphXItem Bar" "GraphXItem Circle"
        // or simply Objecttype without subtype
        // ObjectType eg "ScreenItemSymbolicIO" = ObjectType ScreenItemSymbolicIO

        string objectType = scriptEventGroupString;
        string subType = "";
        int posDot = scriptEventGroupString.IndexOf(".");

        if (posDot != -1)
        {
          objectType = scriptEventGroupString.Substring(0, posDot);
          subType = scriptEventGroupString.Substring(posDot + 1);
        }

        // Matching uses substring containment for the subtype and event, so the first activation
        // that passes ends the search with true.
        foreach (IActivate activate in sysFunc.Activates)
        {
          // type matching
          if (activate.ObjectType.ToUpper(CultureInfo.InvariantCulture).Trim() == objectType.ToUpper(CultureInfo.InvariantCulture).Trim())
          {
            // subtype is empty or there is no subtype or subtypes are equal
            if (subType.Length == 0 || activate.SubType.Length == 0 || activate.SubType.ToUpper(CultureInfo.InvariantCulture).IndexOf(subType.ToUpper(CultureInfo.InvariantCulture)) != -1)
            {
              // events are equal
              if (activate.EventType.Length == 0 || activate.EventType.ToUpper(CultureInfo.InvariantCulture).IndexOf(defaultEventName.ToUpper(CultureInfo.InvariantCulture)) != -1)
              {
                retValue = true;
                break;
              }
            }
          }
        }
      }
      return retValue;
    }

    void IDynamicSnapIn.SelectCategory(CategoryType catType)
    {
    }

    /// <summary>
    /// Deletes the stored HmiDynamic behind the view; selectedObject is not used, and a view that
    /// is not an AnimationView or has no stored dynamic is left alone.
    /// </summary>
    public void DeleteDynamicObject(IHmiObject selectedObject, IAnimationView animationView)
    {
      HmiDynamic hmiDynamic = (animationView as AnimationView)?.hmiDynamic;
      if (null != hmiDynamic)
      {
        hmiDynamic.Delete();
      }
    }

    public void DeleteDynamicObject(IHmiObject selectedObject, ArrayList animationViews)
    {
      foreach (IAnimationView animationView in animationViews)
      {
        DeleteDynamicObject(selectedObject, animationView);
      }
    }

    #endregion

    /// <summary>
    /// Returns false as soon as any Event-category dynamic of the object has function list entries;
    /// with no event dynamics the result stays true.
    /// </summary>
    bool IDynamicSnapIn.IsEventFunctionListEmpty(IHmiObject selectedObject)
    {
      bool retValue = true;
      ArrayList eventDynamics = ((IDynamicSnapIn)this).GetDynamicObjects(selectedObject, CategoryType.Event);
      for (int i = 0; i < eventDynamics.Count; i++)
      {
        if ((((IDynamicObject)eventDynamics[i]).AnimationViewElement as EventScript).GetNrOfFunctionListEntries() > 0)
        {
          retValue = false;
        }
      }
      return retValue;
    }
  }
}
