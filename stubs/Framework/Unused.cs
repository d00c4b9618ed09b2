// Stand-in for the engineering framework: the query types that only GetSystemFolder and
// HotKeySoftKey.GetComplementaryObject use. Nothing calls those two methods, so the types are
// declared for the build and do no work.
using System;
using System.Collections;

namespace Siemens.Welrator.Hmi.Utah.Common.Base
{
  public enum FolderType { UserFolder, SystemFolder }

  public class ExcludeFilter
  {
    public ExcludeFilter(bool excludeDeleted, bool excludeHidden, bool excludeTemplates) { }
  }

  public class StringFilter
  {
    public StringFilter(string filter) { }
  }

  public class MemberSelector
  {
    public MemberSelector(ExcludeFilter excludeFilter, StringFilter stringFilter, object sorting) { }
  }

  public static class ParentSelector
  {
    public static MemberSelector Create(string filter, HmiObjectHandle parent) => throw new NotSupportedException();
  }

  public static class DAHelper
  {
    public static IList LoadHandles(IHmiObjects hmiObjects, MemberSelector selector, int maximum) => throw new NotSupportedException();
  }

  public interface IBaseHmiObjects
  {
    IHmiObjectCollection GetHmiObjectCollection(object context, MemberSelector selector, bool load);
  }
}
