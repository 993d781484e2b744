/*
 * Moves the object on awake so its x and y match the main camera's, keeping its own z.
 */
using UnityEngine;

public class Center : MonoBehaviour {
	// Use this for initialization
	void Awake () {
		CenterOnScreen();
	}
	
	public void CenterOnScreen() {
		Vector3 pos = transform.position;
		pos.x = Camera.main.transform.position.x;
		pos.y = Camera.main.transform.position.y;
		transform.position = pos;
	}
}
