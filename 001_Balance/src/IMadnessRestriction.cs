/// <summary>
/// Decides whether a madness may be applied to a given character.
/// </summary>
public interface IMadnessRestriction
{
    bool CanApply(CharacterEntity character, Madness madness);
}
