using System.Collections;
using System.IO;
using System.Xml;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
  /// <summary>
  /// The animations and animation groups that the snap-in knows, read from the repertory file in the
  /// base directory.
  /// </summary>
  public class AnimationRepertory
  {
    public const string FileName = "AnimationRepertory.xml";

    public AnimationRepertory(string baseDirectory)
    {
      XmlDocument doc = new XmlDocument();
      doc.Load(Path.Combine(baseDirectory, FileName));
      foreach (XmlElement animation in doc.DocumentElement.SelectNodes("Animation"))
      {
        AnimationDescriptions.Add(new AnimationDescription(animation));
      }
      foreach (XmlElement group in doc.DocumentElement.SelectNodes("AnimationGroup"))
      {
        ArrayList fullAnimationNames = new ArrayList();
        foreach (XmlElement member in group.SelectNodes("Animation"))
        {
          fullAnimationNames.Add(member.GetAttribute("Name"));
        }
        AnimationGroups[group.GetAttribute("Name")] = fullAnimationNames;
      }
    }

    public ArrayList AnimationDescriptions { get; } = new ArrayList();

    /// <summary>
    /// Group name to the full names of the animations in it.
    /// </summary>
    public Hashtable AnimationGroups { get; } = new Hashtable();
  }
}
