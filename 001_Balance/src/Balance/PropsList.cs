/*
 * Balance asset holding a list of common props.
 */
using System.Collections.Generic;

namespace Balance
{
    public class PropsList : BalanceObject<PropsList>
    {
        public List<CommonProps> Props { get; private set; }
    }
}
