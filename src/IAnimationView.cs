using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  public interface IAnimationView
  {
    /// <summary>
    /// The function list of the dynamic, Empty when it has none.
    /// </summary>
    HmiObjectHandle FunctionList { get; }
  }
}
