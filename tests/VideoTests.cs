// Video jobs: camera frames on the server at the chosen rate, shown by the client; preview turning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
			new ImageWriter().WritePng(rgb, 640, 480, ColorComponents.RedGreenBlue, s);
		}
		return rgb;
	}

	private static Game StartServer(string camera) {
		Environment.SetEnvironmentVariable("MONITOR_CAMERA_IMAGE", camera);
		Harness.Start("Server");
		Game game = Harness.Get<Game>("/Game(Clone)");
		game.state.jniBridge.isProduct0Acquired = true;
		return game;
	}

	private static void TouchPreview() {
		Harness.Tap(Harness.Center(Harness.Find("/Monitor/VideoPreviewAnchor/VideoPreview")));
	}

	[Fact]
	public void ServerFrameShowsOnClientAsTheCameraPicture() {
		string file = Path.Combine(Harness.NewFolder(), "camera.png");
		byte[] source = Picture(file);
		StartServer(file);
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
		Assert.Equal(240, shown.height);
		double error = 0;
		for(int y = 0; y < 240; y++) {
			for(int x = 0; x < 320; x++) {
				Color32 c = shown.GetPixel(x, y);
				// texture rows count from the bottom, file rows from the top; every second pixel of the 640x480 camera
				int s = ((479 - 2 * y) * 640 + 2 * x) * 3;
				error += Math.Abs(c.r - source[s]) + Math.Abs(c.g - source[s + 1]) + Math.Abs(c.b - source[s + 2]);
			}
		}
		Assert.True(error / (320 * 240 * 3) < 4, "mean error " + error / (320 * 240 * 3));
	}

	[Fact]
	public void FourImagesASecondTakesAFrameEveryQuarterSecond() {
		Game game = StartServer(null);
		game.state.SetPreferenceImagesPerSecond(2);
		Application.LoadLevel("Server");
		Harness.Run(0.5f);
		Harness.Get<Game>("/Game(Clone)").state.jniBridge.isProduct0Acquired = true;
		TouchPreview();
		VideoManager video = Harness.Get<VideoManager>("/Monitor/VideoManager");
		List<float> frames = new List<float>();
		byte[] last = null;
		for(int i = 0; i < 80; i++) {
			Engine.Step(0.05f);
			byte[] jpeg = Field<byte[]>(video, "jpegBytes");
			if(jpeg != last) frames.Add(Time.time);
			last = jpeg;
		}
		Assert.True(frames.Count > 5, "frames " + frames.Count);
		for(int i = 1; i < frames.Count; i++) {
			float gap = frames[i] - frames[i - 1];
			Assert.True(gap >= 0.25f && gap < 0.45f, "gap " + gap);
		}
	}

	[Fact]
	public void DragOnPreviewTurnsItAQuarterAndTheTurnIsKept() {
		StartServer(null);
		Transform preview = GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").transform;
		Vector2 start = Harness.Center(Harness.Find("/Monitor/VideoPreviewAnchor/VideoPreview")) + new Vector2(-60, 20);
		Harness.Touch(0, TouchPhase.Began, start);
		for(int i = 1; i <= 6; i++) {
			Harness.Touch(0, TouchPhase.Moved, start + new Vector2(15 * i, 0));
		}
		Harness.Run(1.5f);
		Harness.Touch(0, TouchPhase.Ended, start + new Vector2(90, 0));
		Harness.Run(0.5f);
		Assert.Equal(270f, preview.rotation.eulerAngles.z, 1);
		Assert.Equal((int)VideoPreview.Corners.UpRight, PlayerPrefs.GetInt("VideoPreviewRotation"));

		Application.LoadLevel("Server");
		Harness.Run(0.5f);
		preview = GameObject.Find("/Monitor/VideoPreviewAnchor/VideoPreview").transform;
		Assert.Equal(270f, preview.rotation.eulerAngles.z, 1);
	}
}
