/*
 * Shows received video frames in a test client: Awake puts a 176x144 RGB texture on the VideoFrame
 * object and finds Net, Start connects as a client, and SetVideoFrame copies packed RGB bytes into
 * the texture.
 */
using UnityEngine;

public class ClientTest : MonoBehaviour {

	private Texture2D videoFrame;
	private Net net;
	private string serverIP;
	
	private void Awake() {
		videoFrame = new Texture2D(176,144, TextureFormat.RGB24, false);
		GameObject.Find("/VideoFrame").GetComponent<MeshRenderer>().material.mainTexture = videoFrame;

		net = GameObject.Find("/Net").GetComponent<Net>();
	}

	private void Start() {
		net.StartClient();
	}

	private void Update() {

	}

	public void SetVideoFrame(byte[] pixels) {
		videoFrame.SetPixels32(ByteToColor32Array(pixels));
		videoFrame.Apply();
	}

	private Color32[] ByteToColor32Array(byte[] bytes) {
		Color32[] arr = new Color32[bytes.Length/3];
		int count = 0;
		for(int i = 0; i < bytes.Length; i+=3) {
			// Three bytes per pixel in red, green, blue order, so a 176x144 frame needs 76032
			// bytes for 25344 pixels; alpha is 1 out of 255.
			arr[count] = new Color32(bytes[i], bytes[i+1], bytes[i+2], 1);
			count++;
		}
		return arr;
	}
}
