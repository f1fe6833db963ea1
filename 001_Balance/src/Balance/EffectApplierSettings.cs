/*
 * Balance data object holding an array of EffectIntroducer entries.
 */
namespace Balance
{
    public class EffectApplierSettings : BalanceObject<EffectApplierSettings>
    {
        public EffectIntroducer[] introducers;
    }
}
