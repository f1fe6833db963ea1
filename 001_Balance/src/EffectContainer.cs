/*
 * Runs a room's effect hooks for a character: on enter or exit it applies the matching
 * EffectApplier, if one is set, then hands the introducer container's OnEnter or OnExit callback
 * to the character.
 */
using Balance;

public class EffectContainer
{
    public EffectApplier enter;
    public EffectApplier exit;
    public EffectIntroducerContainer container;

    public EffectContainer()
    {
    }

    public void OnCharacterEnter(CharacterEntity character)
    {
        if(enter != null)
            enter.Update(character);
        if (container != null)
            character.HandleAction(container.OnEnter);
    }

    public void OnCharacterExit(CharacterEntity character)
    {
        if (exit != null)
            exit.Update(character);
        if(container != null)
            character.HandleAction(container.OnExit);
    }
}
