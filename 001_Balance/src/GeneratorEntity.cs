/*
 * A fuel prop whose on/off state drives lighting for the whole building. Setting fuel clamps it,
 * refreshes the state, and on a state or on/off change sets the light of the street room and of
 * every room. It also tells each squad hero to switch their flashlight for each room. Each update
 * mirrors IsOn into the animator's "Work" flag.
 */
using Balance;
using UnityEngine;

public class GeneratorEntity : FuelEntity {
    public override float Fuel {
        get { return fuel; }
        set { SetFuel( value ); }
    }

    protected override void SetFuel( float value, bool? wasOn = null ) {
        // SetConsumption passes the value from before consumption changed. Without that value, the
        // current IsOn is taken before the new fuel is applied.
        wasOn = ( wasOn == null ) ? IsOn : wasOn.Value;
        fuel = Mathf.Clamp( value, 0f, CurrentProps.MaxFuelAmount );
        if ( UpdateInstanceState() || wasOn != IsOn || wasOn == null ) {
            if ( room != null ) {
                if ( room.Building.StreetRoom != null ) {
                    room.Building.StreetRoom.IsLightOn = IsOn;
                }
                // Rooms are handled only when the generator itself has a room. The street room's
                // light is set but hero flashlights are not.
                foreach ( var room in room.Building.Rooms ) {
                    room.IsLightOn = IsOn;
                    SwitchOnOffSquadFlashlights( room, IsOn );
                }
            }
        }
    }

    private void SwitchOnOffSquadFlashlights( RoomEntity room, bool isOn ) {
        foreach ( var character in R.game.world.squad.Heroes ) {
            character.Instance.NotifyToSwitchOnOffFlashlight( room, isOn );
        }
    }

    protected override void OnUpdate( double time ) {
        var animator = Instance.GetComponent<Animator>();
        if ( animator.isInitialized ) {
            // The flag is set only after the animator is initialized.
            animator.SetBool( Animator.StringToHash( "Work" ), IsOn );
        }
    }
}
