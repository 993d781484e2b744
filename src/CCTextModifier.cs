/*
 * Abstract asset that rewrites CCText components; UpdateAllCCText refreshes only the loaded CCText
 * objects whose Modifier is this asset.
 */
using UnityEngine;

public abstract class CCTextModifier : ScriptableObject {
	public abstract void Modify(CCText text);

	public void UpdateAllCCText() {
		object[] ccTextObjects = FindObjectsOfType(typeof(CCText));
		foreach(CCText ccText in ccTextObjects) {
			if(ccText.Modifier == this) {
				ccText.UpdateText();
			}
		}
	}
}
