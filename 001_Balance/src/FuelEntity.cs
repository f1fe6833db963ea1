/*
 * Abstract base for props that burn fuel. On its first Update it copies the starting consumption
 * from its props. Each Update then applies any pending StartFuel, subtracts consumption times
 * elapsed time from Fuel, and calls the OnUpdate hook. Subclasses implement the Fuel setter and
 * call UpdateInstanceState. That method switches between the working and idle states from the
 * props and runs the props' actions only when the state changes. SetConsumption re-runs SetFuel
 * when the props make consumption part of being on.
 */
using System;
using Balance;
using UniLinq;
using UnityEngine;

public abstract class FuelEntity : StatePropEntity {
    [UnityEngine.SerializeField]
    protected float fuel;
    [UnityEngine.SerializeField]
    private bool init;
    [UnityEngine.SerializeField]
    private float consumption;

    public abstract float Fuel {
        get; set;
    }

    public float StartFuel {
        get; set;
    }

    public FuelProps CurrentProps {
        get; set;
    }

    public bool IsOn {
        get {
            // Fuel must be above zero. With props that set AlsoCheckConsumption, consumption must
            // also be positive. Without props, consumption is ignored.
            return fuel > 0f && ( CurrentProps == null || !CurrentProps.AlsoCheckConsumption || Consumption > 0f );
        }
    }

    public virtual float NormalizeFuel {
        get {
            // For example, fuel 25 with MaxFuelAmount 100 gives 0.25. CurrentProps must be set.
            return fuel / CurrentProps.MaxFuelAmount;
        }
    }

    public virtual float Consumption {
        get {
            return consumption;
        }
    }

    public virtual TaskIconTag IconTag {
        get {
            return CurrentProps.ProgressIcon;
        }
    }

    protected bool UpdateInstanceState() {
        string stateName = IsOn ? CurrentProps.WorkingStateName : CurrentProps.IdleStateName;
        // Actions run only on a real change. The true result tells callers such as
        // GeneratorEntity.SetFuel that a switch happened.
        if ( CurrentState.Name != stateName ) {
            SetState( stateName );
            if ( IsOn ) {
                if ( CurrentProps.OnWorkState != null ) {
                    CurrentProps.OnWorkState.ForEach( action => {action.Action( this );} );
                }
            } else {
                if ( CurrentProps.OnIdleState != null ) {
                    CurrentProps.OnIdleState.ForEach( action => {action.Action( this );} );
                }
            }
            return true;
        }
        return false;
    }

    public override bool IsUpdateable() {
        return true;
    }

    public override void Update( double time ) {
        // The init flag lets StartFuelConsumption be copied only once, so a later SetConsumption
        // value is not overwritten by the props default.
        if ( !init ) {
            if ( CurrentProps != null ) {
                consumption = CurrentProps.StartFuelConsumption;
            }
            init = true;
        }
        base.Update( time );
        if ( Consumption != 0f ) {
            // A pending StartFuel is applied only once consumption is nonzero, then cleared. With
            // consumption 2 and time 0.5, Fuel then drops by 1.
            if ( StartFuel != 0f ) {
                Fuel = StartFuel;
                StartFuel = 0f;
            }
            Fuel -= Consumption * (float)time;
        }

        OnUpdate( time );
    }

    public bool IsWorking() {
        return IsOn && Consumption != 0f;
    }

    public virtual bool ShouldShowProgress() {
        // Without props the progress icon is always shown. With props but no state list it is
        // never shown.
        if ( CurrentProps == null ) {
            return true;
        }
        if ( CurrentProps.showProgressIconStates == null ) {
            return false;
        }
        return CurrentProps.showProgressIconStates.Contains( CurrentState.Name );
    }

    protected virtual void OnUpdate( double time ) {
    }

    public void SetConsumption( float value ) {
        // The on/off value is captured before consumption changes, because under
        // AlsoCheckConsumption the change itself can switch IsOn.
        var wasOn = IsOn;
        consumption = value;
        if ( CurrentProps.AlsoCheckConsumption ) {
            SetFuel( Fuel, wasOn );
        }
    }

    protected virtual void SetFuel( float value, bool? wasOn = null ) {
        UpdateInstanceState();
    }

}
