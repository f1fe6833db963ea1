/*
 * Emits particles manually at a fixed rate up to a cap, placing them at random points inside a
 * room when one is set. It also grows or shrinks the point lights' range. Start caches the
 * configured emission rate and zeroes the built-in rate, so only Update emits. SetCount sets the
 * cap, SetDelay sets the wait before the first emission, and ChangePointLight starts the lights
 * growing or shrinking.
 */
using System;
using UnityEngine;

public class AnomalyLights : MonoBehaviour {
    public ParticleSystem mainParticles;
    public Light[] pointLight;
    public float SpeedChangeValueRage;
    public float wallsMargin = 0.2f;
    public float delayOnPointLight;
    public float maxValueRageInRoom;
    public float maxValueRageInStreet;

    float currentTime = 0;
    float changeValueRage = 0;
    float emissionRate;
    float timeToNextEmission;
    int maxParticles;
    RoomShape room;
    LayerMask mask;

    void Start () {
		emissionRate = mainParticles.emissionRate;
		mainParticles.emissionRate = 0;
        // Start the lights shrinking, so they stay off until ChangePointLight activates them.
        changeValueRage = -1;
    }
	
	// Update is called once per frame
    void Update() {
        // Pin the object to its parent, then lift it so the emitter shape sits wallsMargin above
        // the floor.
        transform.localPosition = Vector3.zero;
        var p = transform.position;
        p.y = mainParticles.shape.radius + wallsMargin;
        transform.position = p;
        var dt = Time.deltaTime;
        if(emissionRate > 0) {
            timeToNextEmission -= dt;
            // This catches up on several emissions in one frame: at rate 20 the interval is 0.05,
            // so a dt of 0.12 gives three attempts. Attempts that hit the cap are dropped, not
            // deferred.
            while(timeToNextEmission < 0) {
                timeToNextEmission += 1 / emissionRate;
                if(mainParticles.particleCount < maxParticles) {
                    if(room != null) {
                        var emitParams = new ParticleSystem.EmitParams();
                        emitParams.position = room.GetRandomPointIn(R.game.random, wallsMargin);
                        mainParticles.Emit(emitParams, 1);
                    }
                    else {
                        mainParticles.Emit(1);
                    }
                }
            }
        }
        // Lights are untouched until currentTime reaches delayOnPointLight.
        if (pointLight.Length > 0 && currentTime >= delayOnPointLight) {
            if (changeValueRage > 0 || pointLight[0].range > 0) {
                Array.ForEach(pointLight, l => l.transform.SetActive(true));
                // Growth stops at the room or street maximum, but shrinking is always applied.
                if (pointLight[0].range < (room != null ? maxValueRageInRoom : maxValueRageInStreet) || changeValueRage < 0) Array.ForEach(pointLight, l => l.range += dt * changeValueRage);
            }
            else Array.ForEach(pointLight, l => l.transform.SetActive(false));
        }
        if (currentTime < delayOnPointLight) currentTime += dt;
    }

	public void SetRoom(RoomShape room) {
        this.room = room;
	}

	public void SetCount(int count) {
		// The system keeps the larger of the old and new caps, so a cap lowered from 50 to 20
		// leaves capacity 50 while emission stops at 20.
		mainParticles.maxParticles = Mathf.Max(count, maxParticles);
		maxParticles = count;
	}

    public void Reset() {
        mainParticles.maxParticles = 0;
        maxParticles = 0;
        if (pointLight.Length > 0) Array.ForEach(pointLight, l => l.transform.SetActive(false));
    }

    public void SetDelay(float delay) {
        timeToNextEmission = delay;
    }

    public void ChangePointLight(bool Activation) {
        if(pointLight.Length > 0) {
            // The mask is recomputed only on activation, so deactivation reuses the last mask.
            if(Activation) mask = ShapeGenerator.GetRoomLightMask(room == null ? null : room, false);
            Array.ForEach(pointLight, l => l.cullingMask = mask);
            // With a speed of 4, a room activation grows at 2 per second, a street activation at 6
            // after tripling, and deactivation shrinks at 8.
            changeValueRage = Activation ? SpeedChangeValueRage * 0.5f : SpeedChangeValueRage * -2f;
            if(Activation && room != null) currentTime = 0;
            if(room == null && Activation) changeValueRage *= 3;
        }
    }
}
