/*
 * Starts loading the Piperoll2p scene asynchronously as soon as this object awakes.
 */
using UnityEngine;

public class Small : MonoBehaviour {

	private void Awake()
	{
		// Load level
		Application.LoadLevelAsync("Piperoll2p");
	}
}
