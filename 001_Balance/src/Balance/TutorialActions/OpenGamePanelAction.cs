/*
 * Describes a step that opens the game panel's dropdown menu and points at one of its buttons,
 * chosen by Target, with optional speech.
 */
using UnityEngine;

using Balance.TutorialActions;
using FullInspector;


namespace Balance.TutorialActions
{
  [InspectorDropdownName("Highlight/Game Panel Dropdown Button")]
  public class OpenGamePanelAction : TutorialAction
  {
    public Speech speech;
    public Target target;

    public enum Target
    {
      Squad,
      Inventory,
      Quest,
      Mail,
      Daily,
    }
  }
}
