// Text field of MyGUI: a touch opens the on-screen keyboard, the typed text goes to the delegate.
using UnityEngine;

public class TextInput : MonoBehaviour {
	public TextMesh textMesh;
	public GameObject cursor;
	public int maxLength;
	public Rect uvField;
	public Rect uvOpen;
	public TextInputDelegate onDone;
	private TouchScreenKeyboard keyboard;

	public void Open() {
		keyboard = TouchScreenKeyboard.Open(textMesh.text, TouchScreenKeyboardType.Default, false, false, false, false, "");
		MyGUI.SetUV(gameObject, uvOpen);
		cursor.renderer.enabled = true;
	}

	public void Close() {
		keyboard = null;
		MyGUI.SetUV(gameObject, uvField);
		cursor.renderer.enabled = false;
	}

	void Update() {
		if(keyboard != null && keyboard.done) {
			string text = keyboard.text == null ? "" : keyboard.text;
			if(text.Length > maxLength) {
				text = text.Substring(0, maxLength);
			}
			Close();
			// The text is shown first, so the delegate can still write another value back.
			textMesh.text = text;
			onDone(text);
		}
	}

	public void UpdateTextInput(string text) {
		textMesh.text = text;
	}
}
