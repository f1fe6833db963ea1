/*
 * Base for prop puzzle panels that check an entered code against a password. Subclasses handle key
 * presses and build the password, and the base generates it on first read and caches it in
 * rightPassword. Ctor must supply the prop before props is used.
 */
using FullInspector;
using System.Linq;
using UnityEngine;

public abstract class PropsInterfaceUI : BaseBehavior
{
    [SerializeField]
    protected string rightPassword = string.Empty;
    [SerializeField]
    protected string pressedPassword = string.Empty;
    [SerializeField]
    protected Balance.Task successCompletion;
    [SerializeField]
    protected Balance.Task failureCompletion;
	protected IProps props;

    public abstract void OnButtonPressed(int number, CharacterEntity hero = null);

	protected abstract string GeneratePassword();

    public ZoneEntity CurrentZone
    {
        get
        {
			if (props == null) return null;
			
            // LINQ Single throws unless exactly one zone holds the prop.
            return R.game.world.ZoneEntities.Single(zone => zone.AllProps.Contains(props.BaseEntity));
        }
    }
    public string Password
    {
        get
        {
            // A serialized value is used as is. An empty result is logged, and each later read
            // tries to generate again.
            if (string.IsNullOrEmpty(rightPassword))
            {
                rightPassword = GeneratePassword();

                if (string.IsNullOrEmpty(rightPassword))
                {
                    LogModule<LogModuleConfigs.Global>.e("Impossible to generate password for {0}!", name);
                }
            }

            return rightPassword;
        }
    }

    public void Ctor(IProps props)
    {
        this.props = props;
    }

    private void OnEnable()
    {
        // Reading Password here forces generation as soon as the panel is enabled.
        LogModule<LogModuleConfigs.Global>.i("Password \"{0}\" generated for {1}.", Password, name);
    }
}
