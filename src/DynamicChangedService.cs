using System;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  public class DynamicChangedEventArgs : EventArgs
  {
    public IDynamicObject DynamicObject;
    public int DynamicEvent;
    public HmiObjectHandle Handle;
    public string Category;
  }

  /// <summary>
  /// Tells the other parts of the program that dynamics changed.
  /// </summary>
  public interface IDynamicChangedService
  {
    event EventHandler<DynamicChangedEventArgs> DynamicChanged;
    event EventHandler<DynamicChangedEventArgs> DynamicEventListChanged;
    event EventHandler<DynamicChangedEventArgs> RequestToChangePropertySheetCategory;

    void FireDynamicChanged(IDynamicObject dynamicObject);
    void FireDynamicEventListChanged(int dynamicEvent, HmiObjectHandle handle);
    void FireDynamicEventRequestToChangePropertySheetCategory(HmiObjectHandle handle, string category);
  }

  public class DynamicChangedService : IDynamicChangedService
  {
    public event EventHandler<DynamicChangedEventArgs> DynamicChanged;
    public event EventHandler<DynamicChangedEventArgs> DynamicEventListChanged;
    public event EventHandler<DynamicChangedEventArgs> RequestToChangePropertySheetCategory;

    /// <summary>
    /// A null dynamic object means that any dynamic may have changed.
    /// </summary>
    public void FireDynamicChanged(IDynamicObject dynamicObject)
    {
      DynamicChanged?.Invoke(this, new DynamicChangedEventArgs { DynamicObject = dynamicObject });
    }

    /// <summary>
    /// dynamicEvent is a DynamicEvent; handle is the item whose events changed.
    /// </summary>
    public void FireDynamicEventListChanged(int dynamicEvent, HmiObjectHandle handle)
    {
      DynamicEventListChanged?.Invoke(this, new DynamicChangedEventArgs { DynamicEvent = dynamicEvent, Handle = handle });
    }

    public void FireDynamicEventRequestToChangePropertySheetCategory(HmiObjectHandle handle, string category)
    {
      RequestToChangePropertySheetCategory?.Invoke(this, new DynamicChangedEventArgs { Handle = handle, Category = category });
    }
  }
}
