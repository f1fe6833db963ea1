/*
 * Instantiates the referenced end-game logo asset and parents it to the scene object named
 * CameraFinal2, which is looked up by name each time.
 */
using System;
using Balance;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class ShowEndGame : IStoryEventAction
{
    public AssetRef<EndGameLogo> logo;

    public override void Apply(IGameSessionEnvironment env)
    {
        EndGameLogo logoInstance = UnityEngine.Object.Instantiate(logo.asset);

        logoInstance.SetParent(GameObject.Find("CameraFinal2"));
    }
}
