// Stand-in for Unity's camera (WebCamTexture, WebCamDevice), fed from an image file, and Texture2D's image codec.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
	public struct WebCamDevice {
		internal string deviceName;
		public string name { get { return deviceName; } }
	}

	/// <summary>One camera showing the picture in the file named by MONITOR_CAMERA_IMAGE (absent: plain grey
	/// 320x240) at the picture's own size; while playing, a new frame is due every 1/requestedFPS s of Time.time.</summary>
	public partial class WebCamTexture : Texture {
		private Color32[] picture;
		private float fps;
		private bool playing;
		private float checkedAt = -1f;
		private int lastFrame = -1;
		private bool updated;

		public static WebCamDevice[] devices { get { return new WebCamDevice[] { new WebCamDevice { deviceName = "Camera" } }; } }

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) {
			fps = requestedFPS;
			string file = Environment.GetEnvironmentVariable("MONITOR_CAMERA_IMAGE");
			if(string.IsNullOrEmpty(file)) {
				texWidth = 320;
				texHeight = 240;
				picture = new Color32[texWidth * texHeight];
				Array.Fill(picture, new Color32(128, 128, 128, 255));
			} else {
				picture = Texture2D.Decode(File.ReadAllBytes(file), out texWidth, out texHeight);
			}
		}

		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }

		/// <summary>Same answer all frame: true when the clock entered a new 1/fps slot since the last frame that asked.</summary>
		public bool didUpdateThisFrame {
			get {
				if(Time.time != checkedAt) {
					checkedAt = Time.time;
					int frame = (int)(Time.time * fps);
					updated = playing && frame != lastFrame;
					lastFrame = frame;
				}
				return updated;
			}
		}

		/// <summary>Bottom row first, as Unity.</summary>
		public Color32[] GetPixels32(Color32[] colors = null) {
			if(colors == null) colors = new Color32[picture.Length];
			Array.Copy(picture, colors, picture.Length);
			return colors;
		}
	}

	public partial class Texture2D {
		/// <summary>Decodes PNG/JPEG data; the texture takes the image's size.</summary>
		public bool LoadImage(byte[] data) {
			try {
				pixels = Decode(data, out texWidth, out texHeight);
				return true;
			} catch(Exception) {
				return false;
			}
		}

		/// <summary>Raw RGB24 bytes (the only raw format the scripts load), bottom row first.</summary>
		public void LoadRawTextureData(byte[] data) {
			for(int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255);
		}

		/// <summary>Not in Unity 4 (it has EncodeToPNG); here because the scripts' native JPEG encoder isn't.</summary>
		public byte[] EncodeToJPG(int quality = 75) {
			byte[] rgb = new byte[pixels.Length * 3];
			for(int i = 0; i < pixels.Length; i++) {
				Color32 c = pixels[(texHeight - 1 - i / texWidth) * texWidth + i % texWidth];
				rgb[i * 3] = c.r;
				rgb[i * 3 + 1] = c.g;
				rgb[i * 3 + 2] = c.b;
			}
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WriteJpg(rgb, texWidth, texHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
			return stream.ToArray();
		}

		/// <summary>Image files are top row first, textures bottom row first.</summary>
		internal static Color32[] Decode(byte[] data, out int w, out int h) {
			ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			w = image.Width;
			h = image.Height;
			Color32[] result = new Color32[w * h];
			for(int i = 0; i < result.Length; i++) {
				int j = ((h - 1 - i / w) * w + i % w) * 4;
				result[i] = new Color32(image.Data[j], image.Data[j + 1], image.Data[j + 2], image.Data[j + 3]);
			}
			return result;
		}
	}
}
