/*
 * Pairs a globally assigned softkey with the template softkey its handle points to, and finds the
 * dynamic of a given class attached to that template for the same key event. The constructor does
 * all the work once. For a key-down, key-up or not-handled event on a softkey, it resolves the
 * template through the screen item manager and then asks the dynamic manager for a matching
 * dynamic, keeping it only if its function list has entries. searchEventName and mustBeDisabled
 * are set as side effects of these lookups, so the read-only properties are meaningful only after
 * construction.
 */
#region Using Directives

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Siemens.Welrator.Hmi.Utah.Common.Base;
  using Siemens.Welrator.Hmi.Utah.Scripting;

  #endregion

  class HotKeySoftKey : IDisposable
  {
    #region Private Members

    /// <summary>
    /// Set only when the constructor accepts the event; otherwise they stay null, so the lookup
    /// helpers must not run on such an instance.
    /// </summary>
    IHmiObjects screenItemManager, dynamicManager;
    IHmiObject originalObject = null, compObject = null, dynamicObject = null;
    const string
      button = "Button",
      buttonEventName = "OnClick",
      buttonPropertyNameForHotKey = "HotKey",
      softKey = "Softkey",
      softKeyEventName = "OnKeyDown",
      softKeyPropertyNameForKeyCode = "KeyCode",
      softKeyGlobalAssEventNameKeyUp = "OnKeyUp",
      softKeyEventNameTwice = "OnPressedNotHandled";
    /// <summary>
    /// searchEventName starts as the key-down event and is overwritten with the caller's event
    /// before the template lookup, so GetDynamicObject filters by that same event.
    /// </summary>
    string
      searchEventName = "OnKeyDown",
      searchFilterName = "Softkey",
      myPropertyName = "HotKey",
      searchPropertyName = "KeyCode",
      eventNameOriginal = string.Empty,
      eventNameComp = string.Empty;
    /// <summary>
    /// Becomes true as soon as a softkey with GlobalAssignment true is seen, even when its template
    /// handle is null and no complementary object results.
    /// </summary>
    bool mustBeDisabled = false;

    #endregion

    #region Constructor

    public HotKeySoftKey(IHmiObject hmiObject, string eventName, string objectClassFullName, DynamicManager dynamicManager)
    {
      this.originalObject = hmiObject;
      // Any other event name, or a null object, leaves every field at its default:
      // ComplementaryObject and DynamicObjectOfComplementaryObject return null, and MustBeDisabled
      // returns false.
      if (null != hmiObject && (eventName == softKeyEventName || eventName == softKeyGlobalAssEventNameKeyUp || eventName == softKeyEventNameTwice))
      {
        //
        // Let's start with softkey
        //
        this.screenItemManager = hmiObject.ManagerHost[TypeResolver.ScreenItem];
        System.Diagnostics.Debug.Assert(null != screenItemManager);

        this.dynamicManager = dynamicManager;
        System.Diagnostics.Debug.Assert(null != dynamicManager);

        //
        // Find complementary Softkey event
        //
        IHmiObject obj = null;
        if (hmiObject.SubType.FullName == "Siemens.Welrator.Hmi.Utah.GraphX.Softkey")
        {
          // Copying the event first makes the dynamic search match it; for example, OnKeyUp on the
          // global softkey looks for an OnKeyUp dynamic on the template.
          this.searchEventName = eventName;
          obj = GetComplementarySoftkey(hmiObject);
        }
        if (null != obj)
        {
          IHmiObject dyn = GetDynamicObject(obj, objectClassFullName);
          this.compObject = obj;
          // The template object is kept even when no relevant dynamic exists; only the dynamic
          // depends on a non-empty function list.
          if (null != dyn && IsRelevant(dyn, hmiObject.ManagerHost))
            dynamicObject = dyn;
        }

        if (null != this.compObject)
        {
          this.eventNameOriginal = eventName;
          // Here eventNameComp equals eventName, since searchEventName was just copied from it.
          this.eventNameComp = this.searchEventName;
        }

        return;
      }
    }

    #endregion

    #region Properties

    public IHmiObject ComplementaryObject
    {
      get { return this.compObject; }
    }

    public bool MustBeDisabled
    {
      get { return mustBeDisabled; }
    }

    public string EventNameOfComplementaryObject
    {
      get { return this.eventNameComp; }
    }

    public IHmiObject DynamicObjectOfComplementaryObject
    {
      get { return this.dynamicObject; }
    }

    /// <summary>
    /// True only for a softkey whose GlobalAssignment value is a boolean true; a missing or
    /// non-boolean value counts as false, and the type check comes first so the unbox cannot fail.
    /// </summary>
    public bool UseEmptyGrid
    {
      get
      {
        if (null != originalObject && originalObject.SubType.FullName == "Siemens.Welrator.Hmi.Utah.GraphX.Softkey")
        {
          IPropertyTable pt = (IPropertyTable)originalObject.BaseHmiObject;
          if (pt is not null)
            if (pt["GlobalAssignment"] is bool)
              if ((bool)pt["GlobalAssignment"])
                return true;
        }
        return false;
      }
    }

    public bool IsSoftkey
    {
      get
      {
        if (null != this.originalObject && this.originalObject.SubType.FullName == "Siemens.Welrator.Hmi.Utah.GraphX.Softkey")
          return true;
        return false;
      }
    }

    #endregion

    #region Private Member

    /// <summary>
    /// Follows the CorrTemplateSoftKeyHandle of a globally assigned softkey to its template,
    /// resolving the handle's Id through the screen item manager. Returns null for non-softkeys,
    /// for softkeys without a true GlobalAssignment, and for a null handle.
    /// </summary>
    IHmiObject GetComplementarySoftkey(IHmiObject refObject)
    {
      if (refObject.SubType.FullName == "Siemens.Welrator.Hmi.Utah.GraphX.Softkey")
      {
        IPropertyTable pt = (IPropertyTable)refObject.BaseHmiObject;
        if (pt is not null)
          if (pt["GlobalAssignment"] is bool)
            if ((bool)pt["GlobalAssignment"])
            {
              this.mustBeDisabled = true;
              object handle = pt["CorrTemplateSoftKeyHandle"];
              if (null != handle)
              {
                HmiObjectHandle hoh = (HmiObjectHandle)handle;
                return this.screenItemManager.GetHmiObject(hoh.Id);
              }
            }
      }
      return null;
    }

    IHmiObject GetComplementaryObject(IHmiObject refObject)
    {
      IHmiObject result = GetComplementarySoftkey(refObject);
      if (null != result)
        return result;

      this.mustBeDisabled = false;

      IPropertyTable pt = refObject as IPropertyTable;
      if (pt is not null)
      {
        if (pt[this.myPropertyName] is int)
        {
          int keyCode = (int)pt[this.myPropertyName];

          //
          // Search in child objects
          //
          MemberSelector parentSelector = ParentSelector.Create(String.Format("HmiSubType='{0}'", searchFilterName), refObject.Parent);

          using (IHmiObjectCollection col = ((IBaseHmiObjects)this.screenItemManager).GetHmiObjectCollection(null, parentSelector, true))
          {
            foreach (IHmiObject obj in col)
            {
              if (obj is not null && obj is IPropertyTable)
              {
                IPropertyTable pt2 = (IPropertyTable)obj;
                if (pt2[this.searchPropertyName] is int)
                {
                  if ((int)pt2[this.searchPropertyName] == keyCode)
                  {
                    //
                    // we found it, this object has the required event
                    //
                    this.mustBeDisabled = true;
                    return obj;
                  }
                }
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Passes a one-item list holding the current searchEventName as the property filter, together
    /// with the class name and refObject's base object. Returns the first entry that is an
    /// IHmiObject, or null when none is.
    /// </summary>
    IHmiObject GetDynamicObject(IHmiObject refObject, string objectClassFullName)
    {
      ArrayList search = new() { this.searchEventName };

      IList dynamics = ((IDynamicManager)this.dynamicManager).GetHmiObjectsForParentTypeAndProperties(refObject.BaseHmiObject, objectClassFullName, search);
      IHmiObject result = null;
      for (int i = 0; i < dynamics.Count; i++)
      {
        result = dynamics[i] as IHmiObject;
        if (null != result)
          break;
      }

      return result;
    }

    /// <summary>
    /// A dynamic counts only if its HmiFunctionList handle is set and not Empty, and the list it
    /// resolves to through the manager host is non-null with at least one entry; a resolved list
    /// with zero entries gives false.
    /// </summary>
    bool IsRelevant(IHmiObject hmiDynamic, IManagerHost managerHost)
    {
      IPropertyTable pt = hmiDynamic as IPropertyTable;
      if (null == pt["HmiFunctionList"] || (HmiObjectHandle)pt["HmiFunctionList"] == HmiObjectHandle.Empty)
        return false;

      HmiObjectHandle hoh = (HmiObjectHandle)pt["HmiFunctionList"];
      IFunctionList functionList = (IFunctionList)managerHost[TypeResolver.FunctionList].GetHmiObject(hoh.Id);
      if (null != functionList)
        if (functionList.NumberOfFunctionListEntries > 0)
          return true;

      return false;
    }

    #endregion

    #region IDisposable Member

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only drops references; none of the managers or objects is disposed here. Afterwards the
    /// object properties return null and UseEmptyGrid and IsSoftkey return false, while
    /// MustBeDisabled keeps its value.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // If disposing equals true, dispose all managed 
        // and unmanaged resources.

        this.dynamicManager = null;
        this.screenItemManager = null;
        this.originalObject = null;
        this.compObject = null;
        this.dynamicObject = null;
      }
    }
    #endregion

  }
}
