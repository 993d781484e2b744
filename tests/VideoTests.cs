// Video jobs: camera frames on the server at the chosen rate, shown by the client; preview turning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

public class VideoTests {
	private static T Field<T>(object o, string name) {
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>A 640x480 PNG: red grows to the right, green downward, blue steps at mid height.</summary>
	private static byte[] Picture(string file) {
		byte[] rgb = new byte[640 * 480 * 3];
		for(int i = 0; i < 640 * 480; i++) {
			int x = i % 640, y = i / 640;
			rgb[i * 3] = (byte)(x * 255 / 639);
			rgb[i * 3 + 1] = (byte)(y * 255 / 479);
			rgb[i * 3 + 2] = (byte)(y < 240 ? 60 : 200);
		}
		using(FileStream s = File.Create(file)) {
			new ImageWriter().WritePng(rgb, 640, 480, StbImageWriteSharp.ColorComponents.RedGreenBlue, s);
		}
		return rgb;
	}

	/// <summary>Opens the Server scene from the menu (after setting preferences) and closes the trial dialog.</summary>
	private static void StartServer(string camera, Action<State> preferences) {
		Environment.SetEnvironmentVariable("MONITOR_CAMERA_IMAGE", camera);
		Harness.Start("Menu");
		Game game = Harness.Get<Game>("/Game(Clone)");
		preferences(game.state);
		game.SetGameMode(Game.Mode.Server);
		Harness.Run(1f);
		// on the dim, below the dialog
		Harness.Tap(new Vector2(240, 80));
		Assert.Null(Harness.Find("/Dim"));
	}

	private static void TouchPreview() {
		Harness.Tap(Harness.Center(Harness.Find("/Monitor/VideoPreviewAnchor/VideoPreview")));
	}

	[Fact]
	public void ServerFrameShowsOnClientAsTheCameraPicture() {
		string file = Path.Combine(Harness.NewFolder(), "camera.png");
		byte[] source = Picture(file);
		StartServer(file, s => { });
		TouchPreview();
		Harness.Run(2f);
		VideoManager server = Harness.Get<VideoManager>("/Monitor/VideoManager");
		byte[] jpeg = Field<byte[]>(server, "jpegBytes");
		Vector3 dimension = server.dimension;
		Assert.NotNull(jpeg);
		Assert.Equal(new Vector3(320, 240, 0), dimension);

		Harness.Start("Client");
		Monitor client = Harness.Get<Monitor>("/Monitor");
		client.SetVideoDimension(dimension);
		client.SetVideoFrame(jpeg);
		Texture2D shown = (Texture2D)GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").renderer.material.mainTexture;
		Assert.Equal(320, shown.width);
		// texture rows count from the bottom, image file rows from the top
		AssertHalfOf(source, (x, y) => shown.GetPixel(x, 239 - y));
		// what is sent is a JPEG that any decoder reads upright
		byte[] sent = ImageResult.FromMemory(jpeg, StbImageSharp.ColorComponents.RedGreenBlue).Data;
		AssertHalfOf(source, (x, y) => new Color32(sent[(y * 320 + x) * 3], sent[(y * 320 + x) * 3 + 1], sent[(y * 320 + x) * 3 + 2], 255));
	}

	/// <summary>The 320x240 picture is every second pixel of the 640x480 source, within JPEG loss.</summary>
	private static void AssertHalfOf(byte[] source, Func<int, int, Color32> pixel) {
		double error = 0;
		for(int y = 0; y < 240; y++) {
			for(int x = 0; x < 320; x++) {
				Color32 c = pixel(x, y);
				int s = ((2 * y + 1) * 640 + 2 * x) * 3;
				error += Math.Abs(c.r - source[s]) + Math.Abs(c.g - source[s + 1]) + Math.Abs(c.b - source[s + 2]);
			}
		}
		Assert.True(error / (320 * 240 * 3) < 4, "mean error " + error / (320 * 240 * 3));
	}

	[Fact]
	public void FourImagesASecondTakesAFrameEveryQuarterSecond() {
		StartServer(null, s => s.SetPreferenceImagesPerSecond(2));
		TouchPreview();
		VideoManager video = Harness.Get<VideoManager>("/Monitor/VideoManager");
		List<float> frames = new List<float>();
		byte[] last = Field<byte[]>(video, "jpegBytes");
		for(int i = 0; i < 80; i++) {
			Engine.Step(0.05f);
			byte[] jpeg = Field<byte[]>(video, "jpegBytes");
			if(jpeg != last) frames.Add(Time.time);
			last = jpeg;
		}
		Assert.True(frames.Count > 5, "frames " + frames.Count);
		for(int i = 1; i < frames.Count; i++) {
			float gap = frames[i] - frames[i - 1];
			// the interval, then a frame to send and up to two to the camera's next frame
			Assert.True(gap >= 0.25f && gap < 0.5f, "gap " + gap);
		}
	}

	[Fact]
	public void DragOnPreviewTurnsItAQuarterAndTheTurnIsKept() {
		StartServer(null, s => { });
		Transform preview = GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").transform;
		Vector2 start = Harness.Center(Harness.Find("/Monitor/VideoPreviewAnchor/VideoPreview")) + new Vector2(-60, 20);
		Harness.Touch(0, TouchPhase.Began, start);
		for(int i = 1; i <= 6; i++) {
			Harness.Touch(0, TouchPhase.Moved, start + new Vector2(15 * i, 0));
		}
		Harness.Run(1.5f);
		Harness.Touch(0, TouchPhase.Ended, start + new Vector2(90, 0));
		Harness.Run(0.5f);
		Quaternion quarter = Quaternion.Euler(0, 0, -90);
		Assert.True(preview.rotation == quarter);
		Assert.Equal((int)VideoPreview.Corners.UpRight, Harness.Get<Game>("/Game(Clone)").state.GetPreferenceVideoPreviewRotation());

		Harness.Get<Monitor>("/Monitor").ToMenu();
		Harness.Run(1f);
		Harness.Get<Game>("/Game(Clone)").SetGameMode(Game.Mode.Server);
		Harness.Run(1f);
		Assert.True(GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").transform.rotation == quarter);
	}
}
