/*
 * Captures webcam frames on the server, turns each into a JPEG and sends it through Net. On
 * clients it shows received JPEGs in a playback texture sized by the last dimension received. On
 * the server the mode runs from stopped to recording to sending and back to recording: Update
 * limits captures to one per NEXT_FRAME_INTERVAL, EncodeJPEGNative fills jpegBytes, and the
 * following Update sends them. Initialize must run before Update. StartVideo must run before
 * pausing, continuing or stopping, because those use the webcam texture it creates. StartVideo
 * itself ends paused, so nothing is captured until ContinueVideo.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class VideoManager : MonoBehaviour {
    private enum RecordingModes {
        stopped,
        recording,
        sending,
        receiving
    }
    private enum PlaybackModes {
        Play,
        Stop,
        Off
    }
    private Monitor monitor;
    private State state;
    private Net net;
    private RecordingModes recordingMode;
    private PlaybackModes playbackMode;
    private static int WEB_CAM_WIDTH = 320;
    private static int WEB_CAM_HEIGHT = 240;
    private static int WEB_CAM_MAX_WIDTH = 480;
    private static int FPS = 15;
    /// <summary>
    /// This is the number of seconds between captured frames. It is static, so all instances share
    /// it, and Initialize sets it.
    /// </summary>
    private static float NEXT_FRAME_INTERVAL;
    private WebCamTexture webCamTexture;
    private Texture2D videoPlaybackTexture;
    private VideoPreview videoPreview;
    private Color32[] videoData;
    /// <summary>
    /// This is set by Color32ToByteArray and read by Update to move from encoding to sending.
    /// </summary>
    private bool encodingTaskCompleted;
    private byte[] pixelResult;
    private byte[] jpegBytes;
    private float frameTimer;
    public Vector3 dimension;
    public TextAsset jpegTemplate;
    private Container activateButton;
    private Container activateButtonBackground;
    private bool isIPhoneWebcamtextureInitialized;
    private IntPtr unmanagedPointer;
    
    // Use this for initialization
    void Awake () {
        recordingMode = RecordingModes.stopped;
        playbackMode = PlaybackModes.Off;
    }

    public void Initialize(Monitor m, Net n, State s, VideoPreview vP, Container aB, Container aBBackgr){
        monitor = m;
        state = s;
        net = n;
        videoPreview = vP;
        videoPreview.SetPosition();
        activateButton = aB;
        activateButtonBackground = aBBackgr;
        int framesPerSecond = state.GetPreferenceImagesPerSecond();
        switch(framesPerSecond){
            case 0: framesPerSecond = 4; break;
            case 1: framesPerSecond = 2; break;
            case 2: framesPerSecond = 1; break;
            default: framesPerSecond = 4; break;
        }
        // The preference maps to an interval: 0 gives 4/4 = 1 s, 1 gives 2/4 = 0.5 s, 2 gives 1/4
        // = 0.25 s, and any other value gives 1 s.
        NEXT_FRAME_INTERVAL = framesPerSecond / 4f;
    }
    // Update is called once per frame
    void Update () {
        if(monitor.mode == Monitor.Modes.Server){
            // A frame is taken only while recording, once the camera exists and has delivered a
            // new image this frame.
            if(recordingMode == RecordingModes.recording 
               && webCamTexture 
               && webCamTexture.didUpdateThisFrame)
            {
                // frameTimer is set only after a send, so the interval counts from the last frame
                // sent rather than from the last capture.
                if(Time.time > frameTimer + NEXT_FRAME_INTERVAL){
                    // On iPhone this runs once per StartRecording, because that method clears the
                    // flag. The dimension and pixel buffer are recomputed from the first delivered
                    // image, then sent to clients, and the preview is rescaled to match.
                    if(!isIPhoneWebcamtextureInitialized && Application.platform == RuntimePlatform.IPhonePlayer){
                        DetermineDimension();
                        videoData = new Color32[webCamTexture.width * webCamTexture.height];
                        isIPhoneWebcamtextureInitialized = true;
                        net.SendVideoDimension();
                        videoPreview.ScaleDimension(webCamTexture.width, webCamTexture.height);
                    }
                    encodingTaskCompleted = false;
                    pixelResult = null;
                    // Switching to sending first keeps the recording branch from starting another
                    // capture. EncodeJPEGNative completes synchronously, so the very next Update
                    // takes the send branch.
                    recordingMode = RecordingModes.sending;
                    EncodeJPEGNative();
                }
            }else if(encodingTaskCompleted && recordingMode == RecordingModes.sending){
                // With no clients the frame is dropped, but the timer and mode still reset, so
                // capture keeps its rhythm.
                if(Net.connectedClients > 0){
                    net.SendVideo(jpegBytes);
                }
                frameTimer = Time.time;
                recordingMode = RecordingModes.recording;
            }
        }
    }
    
    public void StartVideo(){
        if(monitor.mode == Monitor.Modes.Server){
            StartRecording();
        }else if(monitor.mode == Monitor.Modes.Client){
            ResetPlayback();
        }
        PauseVideo();
    }
    
    public void StopVideo(){
        if(monitor.mode == Monitor.Modes.Server){
            // This requires a webcam texture from StartRecording. PauseVideo has the same
            // requirement.
            webCamTexture.Stop();
            recordingMode = RecordingModes.stopped;
        }
        Debug.Log("Video STOPPED");
    }
    
    public void PauseVideo(){
        if(monitor.mode == Monitor.Modes.Server){
            webCamTexture.Pause();
            recordingMode = RecordingModes.stopped;
            net.SendPauseVideoToClients();
        }
        EnableActiveButton();
        Debug.Log("Video PAUSED");
    }
    
    public void ContinueVideo(){
        DisableActiveButton();
        if(monitor.mode == Monitor.Modes.Server){
            // Acting only from stopped keeps a repeated continue from restarting the camera or
            // notifying clients twice.
            if(recordingMode == RecordingModes.stopped){
                webCamTexture.Play();
                recordingMode = RecordingModes.recording;
                net.SendContinueVideoToClients();
                Debug.Log("Video CONTINUED on server");
            }
        }else if(monitor.mode == Monitor.Modes.Client){
            Debug.Log("Video CONTINUED on client");
            if(Net.connectedClients > 0){
                net.SendContinueVideoToServer();
            }
        }
    }

    public void EnableActiveButton(){
        // The renderer and collider toggle together, so the button is hidden and untouchable at
        // the same moment.
        activateButtonBackground.background.renderer.enabled = true;
        activateButtonBackground.background.collider.enabled = true;
    }

    public void DisableActiveButton(){
        activateButtonBackground.background.renderer.enabled = false;
        activateButtonBackground.background.collider.enabled = false;
    }

    public void SetMode(Monitor.Modes m){
        if(m == Monitor.Modes.Server){
            recordingMode = RecordingModes.recording;
        }else if(m == Monitor.Modes.Client){
            playbackMode = PlaybackModes.Off;
        }
    }
    private void EncodeJPEGNative(){
        // GetPixels32 fills videoData, so its length must equal the width times the height of the
        // current camera image.
        webCamTexture.GetPixels32(videoData);
        Color32ToByteArray(webCamTexture.width, webCamTexture.height);
        // The frame size comes from dimension, which is halved for cameras wider than 480, so it
        // matches the byte count built by Color32ToByteArray.
        Texture2D frame = new Texture2D((int)dimension.x, (int)dimension.y, TextureFormat.RGB24, false);
        frame.LoadRawTextureData(pixelResult);
        jpegBytes = frame.EncodeToJPG();
        // A new texture is made for each frame and destroyed right after encoding, so textures do
        // not pile up.
        Destroy(frame);
    }
    private void Color32ToByteArray(int w, int h){
        // This uses the same threshold as DetermineDimension. Both must agree, or
        // LoadRawTextureData receives the wrong number of bytes.
        if(w > WEB_CAM_MAX_WIDTH){
            Color32ToByteArrayReduced(w, h);
        }else{
            Color32ToByteArrayNormal(w, h);
        }
        encodingTaskCompleted = true;
    }
    
    private void Color32ToByteArrayReduced(int w, int h){
        // At 640x480 there are 307200 pixels, giving 307200 / 4 * 3 = 230400 bytes, which is
        // exactly 320x240 RGB.
        pixelResult = new byte[videoData.Length / 4 * 3];
        int bytesPointer = 0;
        int line = 0;
        // Every second row and every second column is kept, taking the top-left pixel of each 2x2
        // block. Alpha is dropped, leaving r, g, b in the RGB24 order.
        for(int y = 0;y < h;y += 2){
            line = y * w;
            for(int x = 0;x < w;x += 2){
                pixelResult[bytesPointer] = videoData[line+x].r;
                pixelResult[bytesPointer+1] = videoData[line+x].g;
                pixelResult[bytesPointer+2] = videoData[line+x].b;
                bytesPointer += 3;
            }
        }
    }
    
    private void Color32ToByteArrayNormal(int w, int h){
        // At 320x240 this is 230400 bytes: one pixel per three bytes, with alpha dropped.
        pixelResult = new byte[w*h*3];
        int di = 0;
        for(int i = 0;i < pixelResult.Length;i += 3){
            pixelResult[i]   = videoData[di].r;
            pixelResult[i+1] = videoData[di].g;
            pixelResult[i+2] = videoData[di].b;
            di++;
        }
    }
    
    private void StartRecording(){
        // A camera from an earlier start is stopped before it is replaced.
        if(webCamTexture){
            webCamTexture.Stop();
        }
        // Meestal is de standaard 640x480, maar kan ook anders, in dat geval moet 
        // het hier geforceerd worden, om betere performance te garanderen
        webCamTexture = new WebCamTexture(WebCamTexture.devices[state.GetPreferenceCameraDevice()].name, WEB_CAM_WIDTH, WEB_CAM_HEIGHT, FPS);
        // The requested 320x240 is only a request, so the real width is read after Play by
        // DetermineDimension.
        webCamTexture.Play();
        DetermineDimension();
        videoPreview.SetPreviewToWebcamTexture(webCamTexture, webCamTexture.width, webCamTexture.height);
        // UpRight and DownLeft are the sideways corners, which need the rotated scale.
        if(videoPreview.corner == VideoPreview.Corners.UpRight || VideoPreview.Corners.DownLeft == videoPreview.corner){
            videoPreview.ResetScaleToBaseScale(true);
        }
        videoPreview.SetPosition();
        videoData = new Color32[webCamTexture.width*webCamTexture.height];
        // The timer starts now, so the first capture comes one interval after starting.
        frameTimer = Time.time;
        // The buffer of an earlier start is freed first; on the first start the pointer is zero,
        // which FreeHGlobal ignores.
        System.Runtime.InteropServices.Marshal.FreeHGlobal(unmanagedPointer);
        // A fixed-size block is allocated on every start and freed on the next start or in
        // OnDisable.
        unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(35000);
        // Clearing the flag makes Update redo the iPhone setup on the next captured frame.
        isIPhoneWebcamtextureInitialized = false;
        Debug.Log("WebCam recording STARTED " + webCamTexture.width + "/" + webCamTexture.height);
    }
    
    private void ResetPlayback(){
        if(videoPlaybackTexture != null){
            Destroy(videoPlaybackTexture);
        }
        // Frames wait for the next dimension, which makes a new texture.
        playbackMode = PlaybackModes.Stop;
    }
    
    private void StartPlayback(){
        playbackMode = PlaybackModes.Play;
        // The texture starts at dimension. LoadImage in SetVideoFrame replaces both its contents
        // and its size with those of the decoded JPEG.
        videoPlaybackTexture = new Texture2D((int)dimension.x, (int)dimension.y, TextureFormat.RGB24, false);
        videoPreview.SetPreviewToPlaybackTexture(videoPlaybackTexture, (int)dimension.x, (int)dimension.y);
        if(videoPreview.corner == VideoPreview.Corners.UpRight || VideoPreview.Corners.DownLeft == videoPreview.corner){
            videoPreview.ResetScaleToBaseScale(true);
        }
        videoPreview.SetPosition();
    }
    private void DetermineDimension(){
        if(webCamTexture.width > WEB_CAM_MAX_WIDTH){
            dimension = new Vector3(webCamTexture.width/2f, webCamTexture.height/2f, 0);
        }else{
            dimension = new Vector3(webCamTexture.width, webCamTexture.height, 0);
        }
    }
    public void SetDimension(Vector3 d){
        Debug.Log("dimension set to " + d);
        dimension = d;
        if(playbackMode == PlaybackModes.Play){
            // The old texture is destroyed before a new one is made for the new size.
            ResetPlayback();
        }
        StartPlayback();
    }
    public void SetVideoFrame(byte[] bytes){
        // Frames that arrive before the first dimension, or after ResetPlayback, are ignored.
        if(playbackMode == PlaybackModes.Play){
            videoPlaybackTexture.LoadImage(bytes);
        }
    }
    private void OnDisable(){
        // Only the server allocates the unmanaged block, in StartRecording.
        if(monitor.mode == Monitor.Modes.Server){
            System.Runtime.InteropServices.Marshal.FreeHGlobal(unmanagedPointer);
        }
    }
}
