/*
 * Defines the action base with a persistent id, and three ways to fix repeatability: always,
 * never, or per instance through a serialized flag.
 */
using UnityEngine;

using FullInspector;


namespace Balance.TutorialActions
{
  public abstract class TutorialActionBase
  {
    [SerializeField, HideInInspector]
    string actionId = System.Guid.NewGuid().ToString();

    [ShowInInspector]
    [InspectorOrder(1)]
    [InspectorHideIf("Repeatable")]
    public string ActionId { get { return actionId; } }


    public abstract bool Repeatable { get; }
  }

  public abstract class RepeatableTutorialAction : TutorialActionBase
  {
    public override bool Repeatable { get { return true; } }
  }

  public abstract class TutorialAction : TutorialActionBase
  {
    [InspectorOrder(0)]
    [SerializeField]
    bool nonRepeatable;


    public override bool Repeatable { get { return !nonRepeatable; } }
  }

  public abstract class NonRepeatableTutorialAction : TutorialActionBase
  {
    public override bool Repeatable { get { return false; } }
  }
}
