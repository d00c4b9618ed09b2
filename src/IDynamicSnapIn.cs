/*
 * Lists, creates, configures and deletes the dynamics of screen items. Callers give either stored
 * objects or their view components, alone or as a multiple selection. They filter by CategoryType,
 * by dynamic state, by a dynamic type name or by the item properties and events that a dynamic
 * belongs to.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// What the dynamics snap-in offers to the other parts of the program: listing, creating and
  /// configuring the dynamics of screen items.
  /// </summary>
  public interface IDynamicSnapIn
  {
    bool CreateDynamicWithEventScript(IDataObject sourceAsIDataObject, IComponent targetAsComponent, bool overwrite, bool modifyInViewAllowed);

    ArrayList GetDynamicObjects(IHmiObject selectedObject);
    /// <summary>
    /// CategoryType is a flags enum, so catType can combine categories, for example Event |
    /// Trigger.
    /// </summary>
    ArrayList GetDynamicObjects(IHmiObject selectedObject, CategoryType catType);
    ArrayList GetDynamicObjects(IHmiObject selectedObject, ArrayList properties);
    /// <summary>
    /// The example calls this overload with a softkey view component, the type name "EventScript"
    /// and a list holding the event name OnKeyDown.
    /// </summary>
    ArrayList GetDynamicObjects(object selectedObject, string dynamicType, ArrayList properties);
    ArrayList GetDynamicObjects(object selectObject, IHmiObject selectedObject, CategoryType catType, DynamicState dynamicState);
    /// <summary>
    /// Takes a primary object plus the whole selection, for dynamics shared across several items.
    /// </summary>
    ArrayList GetDynamicObjects(object primarySelectedObject, object[] selectedObjects, CategoryType categoryType, DynamicState dynamicState);
    ArrayList GetDynamicObjects(object primarySelectedObject, object[] selectedObjects, string dynamicType, ArrayList properties, bool createIfNotExists);

    IDynamicObject CreateNewDynamic(IHmiObject selectedObject, string animationDescriptionInternalID);
    /// <summary>
    /// This overload and the next differ only in the type of the first parameter. A call whose
    /// first argument is statically typed IHmiObject binds to the next one, which returns
    /// IAnimationView. An argument typed object binds here and returns IDynamicObject.
    /// </summary>
    IDynamicObject CreateNewDynamic(object selectedObject, string dynamicName, string propertyName);
    IAnimationView CreateNewDynamic(IHmiObject selectedObject, string dynamicName, string propertyName);
    IAnimationView CreateNewDynamic(IHmiObject selectedObject, string dynamicName, string propertyName, bool checkExisting);
    IAnimationView CreateNewDynamicInDataBase(IHmiObject selectedObject, string dynamicName, string propertyName);

    /// <summary>
    /// The function key is passed as a view component, but the button as its stored object. The
    /// example passes the template softkey and the stored item of Button_1.
    /// </summary>
    bool AssignFunctionKeyToButton(IComponent functionKey, IHmiObject button);
    bool IsEventValidOnFunctionKey(string scriptEventGroupString, string defaultEventName);
    bool IsEventFunctionListEmpty(IHmiObject selectedObject);
    /// <summary>
    /// Accepts a combined CategoryType as well as a single category.
    /// </summary>
    void SelectCategory(CategoryType catType);

    void DeleteDynamicObject(IHmiObject selectedObject, IAnimationView animationView);
    /// <summary>
    /// Takes a list of views for deleting several dynamics of one object at once.
    /// </summary>
    void DeleteDynamicObject(IHmiObject selectedObject, ArrayList animationViews);
  }
}
