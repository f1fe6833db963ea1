/*
 * Effect rules. An IEffectRestriction tells whether an effect may not be applied to a character.
 * An IStatModifier changes stats in three phases: once at the begin, on each update scaled by dt
 * (only when HasUpdateChanges) and once at the end.
 */
namespace Balance
{
    public interface IEffectRestriction
    {
        bool IsRestrict(Effect effect, CharacterEntity context);
    }

    public interface IStatModifier
    {
        bool HasUpdateChanges { get; }

        void OnBeginChange(Stats stats);
        void OnUpdateChange(Stats stats, double dt);
        void OnEndChange(Stats stats);
    }
}
