// Tests of the scripts' public calls: backgrounds, CCText modifiers, time format, NetSync serialization, ClientTest.
using System.Runtime.Serialization;
using UnityEngine;
using Xunit;

public class PublicCallsTests {
	/// <summary>
	/// Upper-cases its label's text, so a test can see which labels a given modifier instance
	/// rewrote.
	/// </summary>
	private class UpperCase : CCTextModifier {
		public override void Modify(CCText text) {
			text.text = text.text.ToUpper();
		}
	}

	[Fact]
	public void SwitchBackgroundTakesOnlyTheTwoBackgrounds() {
		Harness.Start("Menu");
		Background background = Harness.Get<Background>("/Background");
		Material material = GameObject.Find("/Background/Up").renderer.material;
		background.SwitchBackground(1);
		Assert.Same(background.textures[1], material.mainTexture);
		// Index 2 must be ignored, so the texture set through index 1 stays in place.
		background.SwitchBackground(2);
		Assert.Same(background.textures[1], material.mainTexture);
	}

	[Fact]
	public void UpdateAllCCTextRewritesOnlyItsOwnLabels() {
		Harness.Start("Menu");
		UpperCase modifier = ScriptableObject.CreateInstance<UpperCase>();
		CCText own = Label("own", modifier);
		// The other label gets its own modifier instance, so UpdateAllCCText on the first modifier
		// must leave it unchanged.
		CCText other = Label("other", ScriptableObject.CreateInstance<UpperCase>());
		modifier.UpdateAllCCText();
		Assert.Equal("OWN", own.text);
		Assert.Equal("other", other.text);
	}

	/// <summary>
	/// Builds a new object holding a TextMesh with the given text and a CCText whose Modifier is
	/// the given instance.
	/// </summary>
	private static CCText Label(string text, CCTextModifier modifier) {
		GameObject label = new GameObject(text);
		label.AddComponent<TextMesh>().text = text;
		CCText ccText = label.AddComponent<CCText>();
		ccText.Modifier = modifier;
		return ccText;
	}

	[Fact]
	public void FormattedTimeDropsWholeDays() {
		// 3725 s is 1 h 2 min 5 s, giving "1:02:05"; adding 86400 s (one day) must give the same
		// string.
		Assert.Equal("1:02:05", DateTimeHelper.GetFormattedTime(3725));
		Assert.Equal("1:02:05", DateTimeHelper.GetFormattedTime(86400 + 3725));
	}

	[Fact]
	public void DeserializeTakesOnlyTheExpectedType() {
		float[] samples = {0.25f, -1f};
		Assert.Equal(samples, NetSync.Deserialize<float[]>(NetSync.Serialize(samples)));
		// An ArrayList serialized and then read back as float[] must throw SerializationException.
		Assert.Throws<SerializationException>(() => NetSync.Deserialize<float[]>(NetSync.Serialize(new System.Collections.ArrayList())));
	}

	[Fact]
	public void ClientTestStartsAClientAndShowsFrames() {
		Harness.Start("Client");
		Monitor monitor = Harness.Get<Monitor>("/Monitor");
		monitor.CloseDialog();
		Harness.Run(0.2f);
		Assert.Null(Harness.Find("Searching for the baby unit"));
		// ClientTest's frame must end up on this quad, which the test later looks up by its name,
		// /VideoFrame.
		GameObject.CreatePrimitive(PrimitiveType.Quad).name = "VideoFrame";
		ClientTest clientTest = new GameObject("ClientTest").AddComponent<ClientTest>();
		Harness.Run(0.2f);
		// StartClient reports no connection, so the client shows its waiting dialog again
		Assert.NotNull(Harness.Find("Searching for the baby unit"));
		// 176 × 144 pixels × 3 bytes gives 76032 bytes of RGB; the first byte, 200, must appear as
		// the red value of the texture's first pixel.
		byte[] pixels = new byte[176 * 144 * 3];
		pixels[0] = 200;
		clientTest.SetVideoFrame(pixels);
		Texture2D frame = (Texture2D)GameObject.Find("/VideoFrame").renderer.material.mainTexture;
		Assert.Equal(200, frame.GetPixels32()[0].r);
	}
}
