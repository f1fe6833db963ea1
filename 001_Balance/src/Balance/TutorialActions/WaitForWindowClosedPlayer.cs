namespace Balance.TutorialActions
{
  public partial class WaitForWindowClosedPlayer : TutorialActionPlayer<WaitForWindowClosed>
  {
  }
}
