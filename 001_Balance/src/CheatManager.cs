/*
 * A singleton whose presence alone enables cheats. Each press of Plus or Minus raises or lowers
 * Time.timeScale by 0.2, e.g. from 1 to 1.2.
 */
using UnityEngine;

public class CheatManager : SingletonComponent<CheatManager>
{
	public static bool Enabled => Instance != null;
	protected override void AwakeSingleton()
	{
		OnLevelWasLoaded(0);
	}
	
	void OnLevelWasLoaded(int level)
	{
	}
	
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Plus))
		{
			Time.timeScale = Time.timeScale + .2f;
		}
		
		if (Input.GetKeyDown(KeyCode.Minus))
		{
			Time.timeScale = Time.timeScale - .2f;
		}
	}
}
