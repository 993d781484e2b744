// Stand-in for the CCText label component: a TextMesh label whose text a CCTextModifier asset rewrites.
using UnityEngine;

public class CCText : MonoBehaviour {
	public CCTextModifier Modifier;

	public string text {
		get { return GetComponent<TextMesh>().text; }
		set { GetComponent<TextMesh>().text = value; }
	}

	public void UpdateText() {
		Modifier.Modify(this);
	}
}
