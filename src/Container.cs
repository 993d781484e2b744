// Area of MyGUI that holds elements; labels and fields stack downward from its top, a scrollable one scrolls them.
using UnityEngine;

public class Container : MonoBehaviour {
	public GameObject background;
	public Vector3 size;
	/// <summary>
	/// False: the height is that of the stacked elements, and the given position was the top.
	/// </summary>
	public bool isFixedSize;
	public bool isScrollable;
	public float top;
	public float stackHeight;
	public float scroll;
	/// <summary>
	/// Parent of the elements; in a scrollable container it moves with the scroll.
	/// </summary>
	public Transform content;

	public Vector3 GetSize() {
		return isFixedSize ? size : new Vector3(size.x, stackHeight, size.z);
	}

	public Vector3 GetCenter() {
		Vector3 p = transform.position;
		p.y = top - GetSize().y / 2;
		return p;
	}

	public void Scroll(float dy) {
		scroll = Mathf.Clamp(scroll + dy, 0, Mathf.Max(0, stackHeight - size.y));
		content.position = transform.position + new Vector3(0, scroll, 0);
		Clip();
	}

	/// <summary>
	/// Only elements whose centre lies inside the window stay active.
	/// </summary>
	public void Clip() {
		if(!isScrollable) {
			return;
		}
		foreach(Transform t in content) {
			float y = t.position.y;
			t.gameObject.SetActiveRecursively(y < top && y > top - size.y);
		}
	}
}
