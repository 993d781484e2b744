// Touch input of the Game: raycasts new touches into the scene and keeps each finger's state for this frame.
using UnityEngine;

public class GameInput : MonoBehaviour {
	private static int MAX_FINGERS = 10;

	public bool[] isTouchMoved;
	public bool[] isTouchUp;
	public Vector2[] touchPosition;
	/// <summary>
	/// Hit of the touch that began last.
	/// </summary>
	public RaycastHit hit;
	private Game game;
	private float zLevel;

	void Awake() {
		game = GetComponent<Game>();
		isTouchMoved = new bool[MAX_FINGERS];
		isTouchUp = new bool[MAX_FINGERS];
		touchPosition = new Vector2[MAX_FINGERS];
		ResetZLevel();
	}

	/// <summary>
	/// Hits farther from the camera than z are ignored, so nothing behind a dim takes touches.
	/// </summary>
	public void SetZLevel(float z) {
		zLevel = z;
	}

	public void ResetZLevel() {
		zLevel = float.MaxValue;
	}

	void Update() {
		for(int i = 0; i < MAX_FINGERS; i++) {
			isTouchMoved[i] = false;
			isTouchUp[i] = false;
		}
		foreach(Touch touch in Input.touches) {
			int f = touch.fingerId;
			if(f < 0 || f >= MAX_FINGERS) {
				continue;
			}
			touchPosition[f] = touch.position;
			if(touch.phase == TouchPhase.Began) {
				Began(f, touch.position);
			} else if(touch.phase == TouchPhase.Moved) {
				isTouchMoved[f] = true;
			} else if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				isTouchUp[f] = true;
			}
		}
	}

	/// <summary>
	/// In a Game dialog, a touch that lands on no MyGUI element goes to the dialog.
	/// </summary>
	private void Began(int finger, Vector2 position) {
		RaycastHit h;
		bool isGUI = false;
		if(Physics.Raycast(Camera.main.ScreenPointToRay(position), out h) && h.point.z <= zLevel) {
			hit = h;
			isGUI = h.collider.GetComponent<GUITouch>() != null;
			h.collider.gameObject.SendMessage("Select", finger, SendMessageOptions.DontRequireReceiver);
		}
		if(!isGUI && game.state.gameMode == Game.Mode.Dialog) {
			GameObject dialog = GameObject.Find("/Dialog(Clone)");
			if(dialog != null) {
				dialog.GetComponent<Dialog>().NonGUIClick();
			}
		}
	}
}
