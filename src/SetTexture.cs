/*
 * On Awake, sets the assigned texture as the renderer material's main texture.
 */
using UnityEngine;

public class SetTexture : MonoBehaviour {
	public Texture2D tex;

	void Awake() {
		transform.renderer.material.mainTexture = tex;
	}
}
