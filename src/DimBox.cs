/*
 * Marks its game object to persist across scene loads as soon as it awakes.
 */
using UnityEngine;

public class DimBox : MonoBehaviour {
	public string switchToMode;
	
	private GUITexture texture;
	private float startTime;
	private int mode;
	
	void Awake () {
		GameObject.DontDestroyOnLoad(gameObject);
	}
	
	void Start () {
	}
}
