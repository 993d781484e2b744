// Stand-in for Unity's audio: Microphone fed by a WAV file (MONITOR_MICROPHONE_WAV), AudioClip, and AudioSource
// playing on the engine clock into a WAV file (MONITOR_SPEAKER_WAV).
using System;
using System.IO;

namespace UnityEngine {

	public partial class AudioClip : Object {
		internal float[] data;
		internal Action fill;
		private int channelCount;
		private int sampleRate;

		public int samples { get { return data.Length / channelCount; } }
		public int channels { get { return channelCount; } }
		public int frequency { get { return sampleRate; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.data = new float[lengthSamples * channels];
			clip.channelCount = channels;
			clip.sampleRate = frequency;
			return clip;
		}

		public bool GetData(float[] d, int offsetSamples) {
			if(fill != null) fill();
			for(int i = 0; i < d.Length; ++i) d[i] = data[(offsetSamples * channelCount + i) % data.Length];
			return true;
		}

		public bool SetData(float[] d, int offsetSamples) {
			for(int i = 0; i < d.Length; ++i) data[(offsetSamples * channelCount + i) % data.Length] = d[i];
			return true;
		}
	}

	public static partial class Microphone {
		private static AudioClip clip;
		private static float startTime;
		private static long recorded;
		private static float[] wav;
		private static int wavRate;

		static Microphone() {
			Engine.reset += () => clip = null;
		}

		/// <summary>
		/// This stub always reports one device named Microphone; Unity lists the devices actually
		/// present, which may be none.
		/// </summary>
		public static string[] devices { get { return new string[] { "Microphone" }; } }

		/// <summary>
		/// The device name and the loop flag are ignored, so the clip keeps filling circularly.
		/// Unity, with loop false, stops recording once the clip is full.
		/// </summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
			clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
			clip.fill = Fill;
			startTime = Time.time;
			recorded = 0;
			string path = Environment.GetEnvironmentVariable("MONITOR_MICROPHONE_WAV");
			wav = null;
			if(!string.IsNullOrEmpty(path) && File.Exists(path)) wav = Wav.Read(path, out wavRate);
			return clip;
		}

		/// <summary>Records what the engine clock says has arrived since Start, the WAV looped (or silence).</summary>
		private static void Fill() {
			long now = (long)((double)(Time.time - startTime) * clip.frequency);
			recorded = Math.Max(recorded, now - clip.data.Length);
			for(; recorded < now; ++recorded) {
				clip.data[recorded % clip.data.Length] = wav == null || wav.Length == 0 ? 0 : wav[recorded * wavRate / clip.frequency % wav.Length];
			}
		}

		public static int GetPosition(string deviceName) {
			if(clip == null) return 0;
			Fill();
			return (int)(recorded % clip.data.Length);
		}

		public static bool IsRecording(string deviceName) {
			return clip != null;
		}

		public static void End(string deviceName) {
			if(clip != null) clip.fill = null;
			clip = null;
		}
	}

	public partial class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		private bool playing;
		private int position;
		private double playedTime;
		private readonly float[] history = new float[4096];
		private int historyEnd;

		public bool isPlaying { get { return playing; } }

		public int timeSamples {
			get { return position; }
			set { position = value; }
		}

		public void Play() {
			if(!playing) Engine.frameStart += Advance;
			playing = true;
			playedTime = Time.time;
		}

		public void Stop() {
			if(playing) Engine.frameStart -= Advance;
			playing = false;
			Array.Clear(history, 0, history.Length);
		}

		/// <summary>
		/// This only logs the clip name and plays nothing, unlike Unity, which plays the clip on
		/// this source.
		/// </summary>
		public void PlayOneShot(AudioClip sound) {
			Debug.Log("AudioSource.PlayOneShot " + (sound == null ? "" : sound.name));
		}

		/// <summary>
		/// The channel argument is ignored, so every channel gets the same mono history; Unity
		/// returns the output of the given channel.
		/// </summary>
		public void GetOutputData(float[] samples, int channel) {
			for(int i = 0; i < samples.Length; ++i) {
				samples[i] = history[(historyEnd - samples.Length + i + history.Length * 2) % history.Length];
			}
		}

		/// <summary>Plays the clip's samples that the engine clock has reached since the last frame.</summary>
		private void Advance() {
			if(this == null || clip == null) {
				Stop();
				return;
			}
			int n = (int)((Time.time - playedTime) * clip.frequency);
			playedTime += (double)n / clip.frequency;
			float[] played = new float[n];
			int count = 0;
			for(; count < n && playing; ++count) {
				// Only the clip's first channel is read at each sample position; Unity plays all
				// channels of the clip.
				played[count] = clip.data[position * clip.channels] * volume;
				history[historyEnd] = played[count];
				historyEnd = (historyEnd + 1) % history.Length;
				if(++position >= clip.samples) {
					position = 0;
					if(!loop) Stop();
				}
			}
			Wav.Speaker(played, count, clip.frequency);
		}
	}

	/// <summary>16-bit mono WAV reading (microphone) and the speaker file that grows as sources play.</summary>
	internal static class Wav {
		private static FileStream speaker;
		private static int speakerRate;

		static Wav() {
			Engine.reset += () => {
				if(speaker != null) speaker.Dispose();
				speaker = null;
			};
		}

		public static float[] Read(string path, out int rate) {
			byte[] b = File.ReadAllBytes(path);
			rate = 44100;
			for(int p = 12; p + 8 <= b.Length; p += 8 + BitConverter.ToInt32(b, p + 4)) {
				string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
				if(id == "fmt ") rate = BitConverter.ToInt32(b, p + 12);
				if(id == "data") {
					int n = Math.Min(BitConverter.ToInt32(b, p + 4), b.Length - p - 8) / 2;
					float[] s = new float[n];
					for(int i = 0; i < n; ++i) s[i] = BitConverter.ToInt16(b, p + 8 + i * 2) / 32768f;
					return s;
				}
			}
			return new float[0];
		}

		public static void Speaker(float[] samples, int count, int rate) {
			string path = Environment.GetEnvironmentVariable("MONITOR_SPEAKER_WAV");
			if(string.IsNullOrEmpty(path) || count == 0) return;
			if(speaker == null) {
				speaker = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
				speakerRate = rate;
				speaker.Write(Header(0), 0, 44);
			}
			byte[] b = new byte[count * 2];
			for(int i = 0; i < count; ++i) {
				short v = (short)(Mathf.Clamp(samples[i], -1, 1) * 32767);
				b[i * 2] = (byte)v;
				b[i * 2 + 1] = (byte)(v >> 8);
			}
			speaker.Write(b, 0, b.Length);
			long end = speaker.Position;
			speaker.Position = 0;
			speaker.Write(Header((int)(end - 44)), 0, 44);
			speaker.Position = end;
			speaker.Flush();
		}

		private static byte[] Header(int dataBytes) {
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write("RIFF".ToCharArray());
			w.Write(36 + dataBytes);
			w.Write("WAVEfmt ".ToCharArray());
			w.Write(16);
			w.Write((short)1);
			w.Write((short)1);
			w.Write(speakerRate);
			w.Write(speakerRate * 2);
			w.Write((short)2);
			w.Write((short)16);
			w.Write("data".ToCharArray());
			w.Write(dataBytes);
			return m.ToArray();
		}
	}
}
