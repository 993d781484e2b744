/*
 * Streams microphone audio between a server and its clients as Opus packets and plays it back. On
 * the server, StartAudio begins looping capture into a two-second clip. Each Update then hands at
 * most one 2880-sample frame to BufferRecording, which measures the frame's peak, encodes it
 * through the native plugin and passes the bytes to Net. It does this while the sender is active
 * or loud; once the transmit window lapses in silence, it pauses video instead. On the client,
 * OpusDecode writes decoded packets into a looping clip, and Update starts the AudioSource once
 * enough audio is queued ahead of the playhead and stops it when playback catches up with what was
 * written. Start and StartAudio read the Monitor and State that Initialize supplies.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using UnityEngine;

public class AudioManager : MonoBehaviour {

    #region Definitions

    /// <summary>
    /// Cast to int and passed to State.PlaySound to pick the sound played when client playback
    /// starts or stops.
    /// </summary>
    enum PlaybackModes {
        Play = 0,
        Stop = 1,
    }

    /// <summary>
    /// Server capture state: recording while audio is being sent, silentrecording once silence has
    /// paused video, stopped after StopRecording; Update keeps reading frames in both of the first
    /// two.
    /// </summary>
    enum RecordingModes {
        stopped = 0,
        recording = 1,
        silentrecording = 2
    }

    private Monitor monitor;
    private Net net;
    private State state;

    private AudioSource output;
    private AudioClip clip;
    private AudioSensitivity audioSensitivity;
    private AudioVolume audioVolume;

    private RecordingModes recordingMode;

    /// <summary>
    /// Length in seconds of the looping microphone and playback clips.
    /// </summary>
    private static int LENGTH = 2;
    private static int SERVER_FREQUENCY = 44100;
    private static int CLIENT_FREQUENCY = 44100;
    /// <summary>
    /// Samples that must be queued ahead of the client playhead before playback starts, just over
    /// half a second at 44100 Hz.
    /// </summary>
    private static int PLAYBACK_THRESHOLD = 22500;

    /// <summary>
    /// Size of each looping clip: 2 * 44100 = 88200 mono samples, the ring size at which every read
    /// and write position wraps.
    /// </summary>
    private static int SERVER_SAMPLE_LENGTH = (LENGTH*SERVER_FREQUENCY);
    private static int CLIENT_SAMPLE_LENGTH = (LENGTH*CLIENT_FREQUENCY);

    private static int OPUS_FRAME_SIZE = 2880; // Needs to be fit _all_ Opus frame size rules. 
    /// <summary>
    /// Capacity of the buffer that EncodeAudio writes into; only the returned byte count is sent.
    /// </summary>
    private static int OPUS_MAX_BYTE_FRAME_SIZE = 4000;

    /// <summary>
    /// Time of the last loud frame or activity call; audio keeps being sent for the
    /// preference-selected transmit time after it.
    /// </summary>
    private float activityTimer;
    /// <summary>
    /// Read position in the microphone ring, advanced one Opus frame at a time.
    /// </summary>
    private int lastMicPos;
    private float sensitivity;

    string defaultDevice;

    /// <summary>
    /// Keeps Update from starting a new BufferRecording before the previous one has finished. It is
    /// false by default, so the server loop stays idle until StartRecording sets it.
    /// </summary>
    private bool encodingTaskCompleted;
    private bool wasAwake;

    /// <summary>
    /// Position in the playback clip where the next decoded frame is written.
    /// </summary>
    private int playbackBufferOffset;
    /// <summary>
    /// Samples the playhead advanced since the last Update, the last playhead seen, and the total
    /// played since start; the total is compared with playbackBufferLength, the total written.
    /// </summary>
    private int playbackLoopDelta;
    private int playbackLoopLast;
    private int playbackLoopLength;
    private int playbackBufferLength;

    #endregion

    private float[] sampleFrame;
    private byte[] opusByteFrame;
    private int opusByteFrameSize;
    private byte[] opusSendBytes;
    private float[] outputSamples;

    /// <summary>
    /// Native Opus encoder and decoder; each paired GCHandle is allocated while its object exists,
    /// and that decides whether Destroy must be called.
    /// </summary>
    private IntPtr opusEncoder;
    private IntPtr opusDecoder;
    private GCHandle opusEncoderHandle;
    private GCHandle opusDecoderHandle;

    [DllImport("oposx")]
  /* returns an encoder */
  static extern IntPtr CreateOpusEncoder();

    [DllImport("oposx")]
  /* deletes an encoder */
  static extern void DestroyOpusEncoder(IntPtr opusEncoder);

    [DllImport("oposx")]
  /* returns a decoder */
  static extern IntPtr CreateOpusDecoder();

    [DllImport("oposx")]
  /* deletes a decoder */
  static extern void DestroyOpusDecoder(IntPtr opusDecoder);

    /* returns the length in bytes of a datagram*/
    [DllImport("oposx")]
    static extern int EncodeAudio(IntPtr opusEncoder, ref float fIn, ref byte bOut);

    /*  returns the length in samples read */
    [DllImport("oposx")]
    static extern int DecodeAudio(IntPtr opusDecoder, ref byte bIn, int len, ref float fOut);

    private void Awake() {
        output = GetComponent<AudioSource>();
    }

    public void Initialize(Monitor m, Net n, State s) {
        monitor = m;
        net = n;
        state = s;
    }

    private void Start() {
        audioSensitivity = GameObject.Find("/Monitor/AudioSensitivity").GetComponent<AudioSensitivity>();
        audioVolume = GameObject.Find("/Monitor/AudioVolume").GetComponent<AudioVolume>();
        audioSensitivity.Initialize(state, this);
        audioVolume.Initialize(state, this);
        HideVolumeSliderOnServer();
    }

    private void Update() {

        if(monitor.mode == Monitor.Modes.Server) {
            
            if(encodingTaskCompleted) {
                // Buffering Recording
                if(recordingMode == RecordingModes.recording || recordingMode == RecordingModes.silentrecording) {
                    if(Microphone.IsRecording(defaultDevice)) {

                        // Cleared before the call; BufferRecording sets it again when it is done.
                        encodingTaskCompleted = false;

                        BufferRecording();

                        
                    }
                }

            }

        } else if(monitor.mode == Monitor.Modes.Client) {

            // Start Playback if threshold reached
            if(!output.isPlaying && PlaybackThresholdReached()) {
                StartPlayback();
            }

            // Monitoring playback
            if(output.isPlaying) {

                audioSensitivity.Display(TestOutputVolume());

                // Playhead advance since the last frame, allowing for wrap: last 88000 and now 500
                // gives 88200 - 88000 + 500 = 700 samples.
                playbackLoopDelta = (output.timeSamples >= playbackLoopLast) ? output.timeSamples-playbackLoopLast : CLIENT_SAMPLE_LENGTH-playbackLoopLast+output.timeSamples;
                playbackLoopLength += playbackLoopDelta;
                playbackLoopLast = output.timeSamples;


                // Playback has consumed more samples than were decoded, so the clip would replay
                // old data; stop, reset the ring and clear the meter.
                if(playbackLoopLength > playbackBufferLength) {
                    StopPlayback();
                    audioSensitivity.Display(0);
                }

            }
        }

    }

    public void SetMode(Monitor.Modes m) {

        HideVolumeSliderOnServer();

    }

    public void StartAudio() {

        if(monitor.mode == Monitor.Modes.Server) {

            StartRecording();

        } else if(monitor.mode == Monitor.Modes.Client) {

            // Mono looping clip that OpusDecode fills and the AudioSource plays; it must exist
            // before any packet reaches OpusDecode.
            clip = AudioClip.Create("playback", CLIENT_SAMPLE_LENGTH, 1, CLIENT_FREQUENCY, false, false);
            output.clip = clip;
            InitializePlayback();
        }

    }

    public void StopAudio() {

        if(monitor.mode == Monitor.Modes.Server) {

            StopRecording();

        } else if(monitor.mode == Monitor.Modes.Client) {

            StopPlayback();

        }

    }

    private void StartRecording() {
        // The saved preference is an index into Microphone.devices.
        defaultDevice = Microphone.devices[state.GetPreferenceMicrophoneDevice()];

        recordingMode = RecordingModes.recording;
        // Looping capture keeps overwriting the same two-second clip, so lastMicPos has to follow
        // the microphone position around the ring.
        clip = Microphone.Start(defaultDevice, true, LENGTH, SERVER_FREQUENCY);
        Debug.Log("channels: " + clip.channels + " " + clip.frequency + " " + clip.samples);

        activityTimer = Time.time;

        lastMicPos = 0;
        sampleFrame = new float[OPUS_FRAME_SIZE];
        opusByteFrame = new byte[OPUS_MAX_BYTE_FRAME_SIZE];

        encodingTaskCompleted = true;



        // An encoder from an earlier start is freed before it is replaced; the last one is freed
        // together with its handle in OnDisable.
        if(opusEncoderHandle.IsAllocated) {
            DestroyOpusEncoder(opusEncoder);
            opusEncoderHandle.Free();
        }
        opusEncoder = CreateOpusEncoder();
        opusEncoderHandle = GCHandle.Alloc(opusEncoder);

        Debug.Log("Server: Audio Recording started");
    }

    private void StopRecording() {
        recordingMode = RecordingModes.stopped;

        // Reads one last pending frame before the microphone is ended.
        BufferRecording();
        
        Microphone.End(defaultDevice);

        Debug.Log("Audio recording stopped");
    }

    /// <summary>
    /// Keeps the transmit window open as if a loud frame had just arrived; has no effect in client
    /// mode.
    /// </summary>
    public void ContinueRecording() {
        if(monitor.mode == Monitor.Modes.Server) {
            activityTimer = Time.time;
        }
    }

    private void InitializePlayback() {
        Debug.Log("InitializePlayback");
        // Looping lets the playhead wrap through the ring that OpusDecode writes.
        output.loop = true;

        sampleFrame = new float[OPUS_FRAME_SIZE];
        // Receives the 1024 samples that TestOutputVolume reads for the level meter.
        outputSamples = new float[1024];

        if(opusDecoderHandle.IsAllocated) {
            DestroyOpusDecoder(opusDecoder);
            opusDecoderHandle.Free();
        }
        opusDecoder = CreateOpusDecoder();
        opusDecoderHandle = GCHandle.Alloc(opusDecoder);
    }

    private void StartPlayback() {
        if(state.GetPreferenceStartStopSound() == 0)
            state.PlaySound((int)PlaybackModes.Play);
        output.Play();
    }

    public void StopPlayback() {

        if(output.isPlaying && state.GetPreferenceStartStopSound() == 0)
            state.PlaySound((int)PlaybackModes.Stop);

        output.Stop();
        // The next decoded frame is then written at the clip start, where the playhead was reset.
        ResetPlayback();
    }

    private void ResetPlayback() {
        playbackBufferOffset = 0;
        playbackLoopDelta = 0;
        playbackLoopLast = 0;
        playbackLoopLength = 0;
        playbackBufferLength = 0;
        output.timeSamples = 0;
    }

    private void BufferRecording() {
        int pos = Microphone.GetPosition(defaultDevice);
        // Nothing is read if the microphone has not moved, but encodingTaskCompleted is still set
        // below so Update keeps polling.
        if(pos != lastMicPos) {

            int length = 0;

            if(pos > lastMicPos) {
                length = pos-lastMicPos;
            } else {
                // The microphone wrapped past the clip end: lastMicPos 87000 and pos 2000 give
                // 88200 - 87000 + 2000 = 3200 available samples.
                length = SERVER_SAMPLE_LENGTH-lastMicPos+pos;
            }

            // Only a full frame is taken, and at most one per call, so any backlog is read on
            // later frames. With 3200 available, 2880 are read from 87000, and lastMicPos becomes
            // 89880 - 88200 = 1680.
            if(length > OPUS_FRAME_SIZE) {

                clip.GetData(sampleFrame, lastMicPos);

                lastMicPos += OPUS_FRAME_SIZE;
                if(lastMicPos >= SERVER_SAMPLE_LENGTH) {
                    lastMicPos -= SERVER_SAMPLE_LENGTH;
                }

                float maxVolume = TestInputVolume();

                // Sends while inside the transmit window (preference 1 gives 15 seconds after the
                // last activity) or when this frame's peak exceeds the sensitivity threshold.
                if(activityTimer+GetPreferenceTransmitTimeInSeconds() > Time.time || maxVolume > sensitivity) {

                    recordingMode = RecordingModes.recording;

                    OpusEncode();
                    
                    // Only a loud frame extends the window and keeps video running; frames sent
                    // only because the window is still open do not.
                    if(maxVolume > sensitivity) {
                        activityTimer = Time.time;

                        monitor.ContinueVideo();
                    }

                    if(Net.connectedClients > 0)
                        net.SendAudio(opusSendBytes);
                } else {
                    // Pauses video once per silent stretch, and only when the video preview is not
                    // selected; switching to silentrecording stops repeated PauseVideo calls.
                    if(recordingMode != RecordingModes.silentrecording && monitor.isVideoPreviewNotSelected()) {
                        monitor.PauseVideo();
                        recordingMode = RecordingModes.silentrecording;
                    }
                }

                audioSensitivity.Display(maxVolume);

            }

        }
        encodingTaskCompleted = true;
        
    }

    /// <summary>
    /// Peak absolute sample of the current frame, compared with sensitivity and shown on the lamp
    /// meter.
    /// </summary>
    private float TestInputVolume() {
        float maxVolume = 0.0f;
        for(int i = 0; i < sampleFrame.Length; ++i) {
            maxVolume = Mathf.Max(maxVolume, Mathf.Abs(sampleFrame[i]));
        }
        return maxVolume;
    }

    /// <summary>
    /// Peak of the 1024 samples currently playing on channel 0; used only for the client meter.
    /// </summary>
    private float TestOutputVolume() {
        float maxVolume = 0.0f;
        output.GetOutputData(outputSamples, 0); // fill array with samples
        for(int i = 0; i < outputSamples.Length; ++i) {
            maxVolume = Mathf.Max(maxVolume, Mathf.Abs(outputSamples[i]));
        }
        return maxVolume;
    }

    private void OpusEncode() {
        // The native call reads the frame and writes the packet starting at the first element of
        // each array, and returns the number of encoded bytes.
        opusByteFrameSize = EncodeAudio(opusEncoder, ref sampleFrame[0], ref opusByteFrame[0]);

        // An array of exactly that length is what BufferRecording hands to Net.SendAudio.
        opusSendBytes = new byte[opusByteFrameSize];
        Array.Copy(opusByteFrame, 0, opusSendBytes, 0, opusByteFrameSize);

        encodingTaskCompleted = true;
    }

    private bool PlaybackThresholdReached() {
        // Nothing decoded yet, so playback cannot start.
        if(playbackBufferLength != 0) {
            int distanceToStart = 0;

            // Samples queued between the playhead and the write offset around the ring. With 8
            // frames written from 0, the offset is 23040 and the playhead 0, so 23040 > 22500
            // starts playback; 7 frames (20160) are not enough. If the playhead equals the offset,
            // the whole ring counts as queued.
            if(output.timeSamples < playbackBufferOffset) {
                distanceToStart = playbackBufferOffset-output.timeSamples;
            } else {
                distanceToStart = (CLIENT_SAMPLE_LENGTH-output.timeSamples)+playbackBufferOffset;
            }

            if(distanceToStart > PLAYBACK_THRESHOLD) {
                return true;
            } else {
                return false;
            }
        } else {
            return false;
        }
    }

    /// <summary>
    /// Called for each received packet and needs InitializePlayback first for the clip, sampleFrame
    /// and decoder. Every call writes the whole 2880-sample sampleFrame at playbackBufferOffset and
    /// counts it as buffered.
    /// </summary>
    public void OpusDecode(byte[] opusBytes) {

        DecodeAudio(opusDecoder, ref opusBytes[0], opusBytes.Length, ref sampleFrame[0]);

        clip.SetData(sampleFrame, playbackBufferOffset);
        playbackBufferLength += sampleFrame.Length;

        
        playbackBufferOffset += sampleFrame.Length;
        // Wraps the write position: 86400 + 2880 = 89280 becomes 1080.
        if(playbackBufferOffset >= CLIENT_SAMPLE_LENGTH) {
            playbackBufferOffset -= CLIENT_SAMPLE_LENGTH;
        }

        
    }

    public void SetVolume(float v) {
        output.volume = v;
    }

    /// <summary>
    /// s becomes the peak threshold BufferRecording compares against, and the lamp colors are
    /// updated to match it.
    /// </summary>
    public void SetSensitivity(int pos, float s) {
        sensitivity = s;
        audioSensitivity.CheckLamps(s);
    }

    /// <summary>
    /// Stores a knob position received from the network and moves the local knob to it.
    /// </summary>
    public void ReceiveSensitivityKnobPos(int pos) {
        state.SetPreferenceSensitivityKnobPos(pos);
        audioSensitivity.ReceiveSensitivityKnobPos(pos);
    }

    public void SendSensitivityKnobPos(int pos) {
        net.SendSensitivityKnobPos(pos);
    }

    public void ResetAudioActivityTimer() {
        activityTimer = Time.time;
    }


    // Getter

    private int GetPreferenceTransmitTimeInSeconds() {
        // Maps preference index 0 to 3 to 5, 15, 30 or 60 seconds; any other value falls back to
        // 5.
        switch(state.GetPreferenceTransmitTime()) {
            case 0: return 5;
            case 1: return 15;
            case 2: return 30;
            case 3: return 60;
        }

        return 5;
    }

    // Show / Hide

    private void HideVolumeSliderOnServer() {
        // The volume control applies only to client playback; the null check covers calls made
        // before Start has found it.
        if(audioVolume != null && monitor.mode == Monitor.Modes.Server) {
            audioVolume.gameObject.SetActiveRecursively(false);
        } else if(audioVolume != null && monitor.mode == Monitor.Modes.Client) {
            audioVolume.gameObject.SetActiveRecursively(true);
        }
    }

    private void OnDisable()
    {  
        // Frees only the native object that belongs to the current mode, once audio has created it.
        if(monitor != null) {
            if(monitor.mode == Monitor.Modes.Server && opusEncoderHandle.IsAllocated) {        
                DestroyOpusEncoder(opusEncoder);
                opusEncoderHandle.Free();
            } else if(monitor.mode == Monitor.Modes.Client && opusDecoderHandle.IsAllocated) {
                DestroyOpusDecoder(opusDecoder);
                opusDecoderHandle.Free();
            }
        }
    }

}
