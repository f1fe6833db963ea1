/*
 * A fuel prop that heats its building. Setting Fuel clamps it to the range 0 to MaxFuelAmount and
 * refreshes the working or idle state. Each update, the temperature moves towards the furnace's
 * target temperature while on, or towards zero while off. Every change of temperature makes the
 * building renormalize its temperature.
 */
using Balance;
using UnityEngine;

public class FurnaceEntity : FuelEntity, IHeatEmitter {

    FurnaceProps furnace;
    private FurnaceProps Furnace {
        get {
            // The cast props are cached on first access, so CurrentProps must be FurnaceProps by
            // then. Later changes to CurrentProps are not seen here.
            furnace = furnace ?? (FurnaceProps)CurrentProps;
            return furnace;
        }
    }

    [UnityEngine.SerializeField]
    private float temperature;

    public override float Temperature {
        get {
            return temperature;
        }
    }

    public override float Fuel {
        get {
            return fuel;
        }

        set {
            fuel = Mathf.Clamp( value, 0f, CurrentProps.MaxFuelAmount );
            UpdateInstanceState();
        }
    }

    protected override void OnUpdate( double time ) {
        var targetTemp = IsOn ? Furnace.Temperature : 0f;
        // The step is time times HeatSpeed. With HeatSpeed 10 and time 0.5, the temperature moves
        // at most 5 towards the target.
        var newTemp = (float)MathfExt.MoveTowards( temperature, targetTemp, (float)time * Furnace.HeatSpeed );
        if ( newTemp != temperature ) {
            temperature = newTemp;
            room.Building.NormalizeTemperature();
        }
    }
}
