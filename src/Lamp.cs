/*
 * Shows one indicator lamp by choosing a quadrant of its texture through the mesh UVs. SetState
 * stores the state and hands that quadrant's corners to Mesh3D.SetUVMapping, and Awake starts
 * every lamp off.
 */
using UnityEngine;

public class Lamp : MonoBehaviour {

	#region Definitions

	public enum State {
		Off = 0,
		Red = 1,
		Yellow = 2,
		Green = 3
	}

	private State state;
	private Vector2 uv0, uv1;
	private Mesh mesh;

	#endregion

	private void Awake() {
		mesh = transform.Find("Mesh").GetComponent<MeshFilter>().mesh;

		SetState(State.Off);
	}

	public void SetState(State s) {
		state = s;
		SetUVs();
		Mesh3D.SetUVMapping(mesh, uv0, uv1);
	}

	public State GetState() {
		return state;
	}

	private void SetUVs() {
		// Off and Red use the top half (v 0.5 to 1) and Yellow and Green the bottom half; Off and
		// Yellow use the left half and Red and Green the right.
		switch(state) {
			case State.Off:
				uv0 = new Vector2(0, 0.5f);
				uv1 = new Vector2(0.5f, 1);
				break;
			case State.Red:
				uv0 = new Vector2(0.5f, 0.5f);
				uv1 = new Vector2(1, 1);
				break;
			case State.Yellow:
				uv0 = new Vector2(0, 0);
				uv1 = new Vector2(0.5f, 0.5f);
				break;
			case State.Green:
				uv0 = new Vector2(0.5f, 0);
				uv1 = new Vector2(1, 0.5f);
				break;
		}
	}

}
