// Quad helper: maps an atlas area onto a quad and places an object from the screen's top-left corner.
using UnityEngine;

public class Mesh3D : MonoBehaviour {
	public float borderTop;
	public float borderLeft;

	/// <summary>
	/// uv0 is the lower-left and uv1 the upper-right corner, for the vertex order of Unity's quad.
	/// </summary>
	public static void SetUVMapping(Mesh mesh, Vector2 uv0, Vector2 uv1) {
		mesh.uv = new Vector2[] {uv0, new Vector2(uv1.x, uv0.y), new Vector2(uv0.x, uv1.y), uv1};
	}

	/// <summary>
	/// Puts the object's top-left corner borderLeft and borderTop inside the screen's top-left corner.
	/// </summary>
	public void SetPosition() {
		Camera cam = Camera.main;
		float halfHeight = cam.orthographicSize;
		Vector3 c = cam.transform.position;
		Vector3 s = transform.lossyScale;
		transform.position = new Vector3(c.x - halfHeight * cam.aspect + borderLeft + s.x / 2, c.y + halfHeight - borderTop - s.y / 2, transform.position.z);
	}
}
