/*
 * Shows the renderer on entering a camera's view and disables this component on leaving it.
 */
using UnityEngine;

public class visible : MonoBehaviour {
	
	void OnBecameVisible() {
    	renderer.enabled = true ;
	}

	void OnBecameInvisible() {
    	enabled = false ;
	}
}
