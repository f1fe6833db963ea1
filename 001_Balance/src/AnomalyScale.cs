/*
 * Holds an anomaly level that grows each time step by growSpeed times the elapsed time, starting
 * from the growSpeed in the settings. Every assignment that changes the level notifies
 * R.game.progress.
 */
using Balance;
using UnityEngine;

public class AnomalyScale : IUpdatable {
    [SerializeField]
    private AnomalyScaleSettings settings;

    public AnomalyScale(AnomalyScaleSettings s) {
        settings = s;
        growSpeed = settings.growSpeed;
    }

    [SerializeField]
    private float value;

    public float Value {
        get { return value; }
        set {
            if (this.value == value)
                return;
            this.value = value;
            R.game.progress.OnAnomalyChanged();
        }
    }

    [SerializeField]
    private float growSpeed;

    public float GrowSpeed {
        get { return growSpeed; }
        set { growSpeed = value; }
    }

    public AnomalyScaleSettings Settings {
        get { return settings; }
    }

    void IUpdatable.UpdateTime(double dt) {
        Value += growSpeed * (float)dt;
        // The level is clamped after it grows, so it stays between 0 and maxValue. For example,
        // growSpeed 0.5 over dt 2 adds 1, and the result is then capped at maxValue.
        Value = Mathf.Clamp(Value, 0f, settings.maxValue);
    }
}
