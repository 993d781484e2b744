// Audio tests: a server's tone played by its client, the client's playback threshold and underrun, voice activation on the server.
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class AudioTests {
	/// <summary>
	/// Samples per Opus frame that Send encodes; at 44100 Hz one frame lasts 2880 / 44100 ≈ 0.065
	/// s.
	/// </summary>
	private const int FRAME = 2880;
	private const string ACTIVATE_BUTTON = "Container 2/Container 3/Background";

	[DllImport("oposx")]
	private static extern IntPtr CreateOpusEncoder();

	[DllImport("oposx")]
	private static extern int EncodeAudio(IntPtr encoder, float[] samples, byte[] packet);

	/// <summary>
	/// xUnit makes a new instance for each test, so each test starts with a fresh encoder and
	/// framesSent at 0.
	/// </summary>
	private IntPtr encoder = CreateOpusEncoder();
	private int framesSent;

	/// <summary>Encodes frames of a 440 Hz tone as the server does and hands them to this client's Monitor.</summary>
	private void Send(int frames) {
		// frames is a running total, not a count to add: after Send(7), a call to Send(8) encodes
		// only one more frame, frame 7.
		for(; framesSent < frames; ++framesSent) {
			float[] samples = new float[FRAME];
			for(int i = 0; i < FRAME; ++i) {
				// The sample index continues from earlier frames, so the tone has no phase jump at
				// frame edges.
				samples[i] = 0.5f * (float)Math.Sin(2 * Math.PI * 440 * (framesSent * FRAME + i) / 44100);
			}
			byte[] packet = new byte[4000];
			Array.Resize(ref packet, EncodeAudio(encoder, samples, packet));
			Harness.Get<Monitor>("/Monitor").AddOpusBytesToAudioBuffer(packet);
		}
	}

	/// <summary>A server Player hears a 440 Hz tone; this unit, its client, plays it at 440 Hz.</summary>
	[Fact]
	public void ClientPlaysTheServersToneAtItsPitch() {
		string dir = Harness.PortsFolder(26200), speakerWav = Path.Combine(dir, "speaker.wav"), microphoneWav = Path.Combine(dir, "microphone.wav");
		WriteWav(microphoneWav, 44100, i => (short)(16000 * Math.Sin(2 * Math.PI * 440 * i / 44100)));
		Environment.SetEnvironmentVariable("MONITOR_SPEAKER_WAV", speakerWav);
		try {
			using(PlayerProcess server = Harness.StartPlayer("Server", dir, "MONITOR_MICROPHONE_WAV=" + microphoneWav)) {
				Harness.StartUnit("Client", 26200);
				AudioSource speaker = Harness.Get<AudioSource>("/Monitor/AudioManager");
				Assert.True(Harness.Until(() => speaker.isPlaying, 20), "nothing played");
				// Runs 2 more seconds with no exit condition, so playback must still be going
				// afterwards.
				Harness.Until(() => false, 2);
				Assert.True(speaker.isPlaying);
			}
		} finally {
			// Cleared even when the test fails, so the variable does not carry into later tests in
			// the same process.
			Environment.SetEnvironmentVariable("MONITOR_SPEAKER_WAV", null);
		}
		byte[] bytes;
		// ReadWrite sharing lets the file open even while another handle still has it open for
		// writing.
		using(FileStream f = new FileStream(speakerWav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
			bytes = new byte[f.Length];
			f.ReadExactly(bytes);
		}
		// Skips the 44-byte header written by a standard WAV file, then scales each 16-bit sample
		// into -1..1.
		float[] played = new float[(bytes.Length - 44) / 2];
		for(int i = 0; i < played.Length; ++i) played[i] = BitConverter.ToInt16(bytes, 44 + i * 2) / 32768f;
		// At least 1.5 s, so that Power, which starts at index 22050 (0.5 s), still sums at least
		// one second of tone.
		Assert.True(played.Length > 44100 * 3 / 2, "played " + played.Length + " samples");
		int pitch = 0;
		double best = 0;
		// Scans 300 to 600 Hz in 1 Hz steps and keeps the frequency with the most power.
		for(int f = 300; f <= 600; ++f) {
			double p = Power(played, 22050, f);
			if(p > best) {
				best = p;
				pitch = f;
			}
		}
		Assert.InRange(pitch, 438, 442);
	}

	[Fact]
	public void PlaybackStartsPastTheThresholdAndStopsOnUnderrun() {
		Environment.SetEnvironmentVariable("MONITOR_SPEAKER_WAV", null);
		Harness.Start("Client");
		AudioSource speaker = Harness.Get<AudioSource>("/Monitor/AudioManager");
		// Seven frames are 20160 samples ≈ 0.46 s and must stay below the client's start
		// threshold. The eighth frame (23040 samples ≈ 0.52 s) must pass it.
		Send(7);
		Harness.Run(0.2f);
		Assert.False(speaker.isPlaying);
		Send(8);
		Harness.Run(0.05f);
		Assert.True(speaker.isPlaying);
		Harness.Run(0.4f);
		Assert.True(speaker.isPlaying);
		// About 0.45 s have played so far, less than the 0.52 s buffered; another 0.3 s runs past
		// the end, so the buffer underruns.
		Harness.Run(0.3f);
		Assert.False(speaker.isPlaying);
	}

	/// <summary>A second loud, 19 quiet, looped: video runs while loud, pauses once the chosen 15 s hold has passed, runs again when loud.</summary>
	[Fact]
	public void QuietInputPausesVideoAfterTheChosenTransmitTime() {
		string wav = Path.Combine(Harness.NewFolder(), "microphone.wav");
		WriteWav(wav, 20 * 44100, i => i < 44100 ? (short)(16000 * Math.Sin(2 * Math.PI * 440 * i / 44100)) : (short)0);
		Environment.SetEnvironmentVariable("MONITOR_MICROPHONE_WAV", wav);
		try {
			Harness.Start("Server");
			PlayerPrefs.SetInt("TransmitTime", 1);
			Assert.Null(Harness.Find(ACTIVATE_BUTTON));
			// Loud for the first second, then the 15 s hold ends near 16 s: still running at 13.5
			// s, and paused by 16.5 s.
			Harness.Run(13.5f);
			Assert.Null(Harness.Find(ACTIVATE_BUTTON));
			Harness.Run(3f);
			Assert.NotNull(Harness.Find(ACTIVATE_BUTTON));
			// At 20.5 s the 20 s file has looped into its loud first second again, so the button
			// is gone once more.
			Harness.Run(4f);
			Assert.Null(Harness.Find(ACTIVATE_BUTTON));
		} finally {
			Environment.SetEnvironmentVariable("MONITOR_MICROPHONE_WAV", null);
		}
	}

	/// <summary>Goertzel power of frequency f in x from index start.</summary>
	private static double Power(float[] x, int start, double f) {
		// c is the Goertzel coefficient 2·cos(2πf/44100); s1 and s2 hold the last two filter
		// outputs.
		double c = 2 * Math.Cos(2 * Math.PI * f / 44100), s1 = 0, s2 = 0;
		for(int i = start; i < x.Length; ++i) {
			double s = x[i] + c * s1 - s2;
			s2 = s1;
			s1 = s;
		}
		// Squared magnitude at f, which grows with both the tone's strength and the number of
		// samples summed.
		return s1 * s1 + s2 * s2 - c * s1 * s2;
	}

	private static void WriteWav(string path, int samples, Func<int, short> sample) {
		using(BinaryWriter w = new BinaryWriter(File.Create(path))) {
			// ToCharArray makes BinaryWriter write the bare characters, one byte each, instead of
			// a length-prefixed string.
			w.Write("RIFF".ToCharArray());
			// RIFF chunk size: the 36 header bytes after this field plus 2 bytes per sample.
			w.Write(36 + samples * 2);
			w.Write("WAVEfmt ".ToCharArray());
			w.Write(16);
			// PCM format 1, then one channel, 44100 Hz, 88200 bytes per second (44100 × 2), 2-byte
			// blocks and 16 bits per sample.
			w.Write((short)1);
			w.Write((short)1);
			w.Write(44100);
			w.Write(88200);
			w.Write((short)2);
			w.Write((short)16);
			w.Write("data".ToCharArray());
			w.Write(samples * 2);
			for(int i = 0; i < samples; ++i) w.Write(sample(i));
		}
	}
}
