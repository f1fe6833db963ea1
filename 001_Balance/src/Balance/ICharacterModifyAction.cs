/*
 * Actions run on a character. Handle applies the action and yields follow-up actions, which the
 * caller runs in turn; Cancel undoes an action that supports it and yields its own follow-ups.
 */
using System.Collections.Generic;

namespace Balance
{
    public interface ICharacterModifyAction
    {
        IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context);
    }

    public interface ICharacterModifyActionCancel
    {
        IEnumerable<ICharacterModifyAction> Cancel(CharacterEntity context);
    }

    /// <summary>
    /// Holds character actions; Effect and Task are such holders through IActionContainer.
    /// </summary>
    public interface IHaveCharacterActions
    {
    }

    /// <summary>
    /// The actions run before, periodically during (every periodicActionRepeatTime seconds) and
    /// after an effect or task.
    /// </summary>
    public interface IActionContainer : IHaveCharacterActions
    {
        ICharacterModifyAction preAction { get; }
        ICharacterModifyAction periodicAction { get; }
        double periodicActionRepeatTime { get; }
        ICharacterModifyAction postAction { get; }
    }
}
