/*
 * Always non-repeatable; TutorialActionPlayers runs no player for actions of this type.
 */
namespace Balance.TutorialActions
{
  public abstract class TransactionTutorialAction : NonRepeatableTutorialAction {}
}
