using UnityEngine;

/// <summary>
/// Fills the screen with a tiled background texture that can be switched.
/// </summary>
public class Background : MonoBehaviour {
    private Material backgroundMaterial;
    public Texture2D[] textures;

	// Use this for initialization
	void Awake () {
        backgroundMaterial = transform.Find("Up").renderer.material;
        // Backgrounds są tile'owane, żeby pokryć cały ekran, żeby nie było
        // prześwitujących pustych obszarów w backgroundzie
        float x = Mathf.Ceil((float) Screen.width / textures[0].width);
        float y = Mathf.Ceil((float) Screen.height / textures[0].height);
        backgroundMaterial.mainTextureScale = new Vector2(x, y);
	}
	
    public void LoadBackground(int id){
        
    }
    public void SwitchBackground(int id){
        // Only ids 0 and 1 change the texture; other ids are ignored.
        switch(id){
            case 0 : backgroundMaterial.mainTexture = textures[id]; break;
            case 1 : backgroundMaterial.mainTexture = textures[id]; break;
        }
    }
}
