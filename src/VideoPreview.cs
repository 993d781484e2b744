/*
 * Shows the video preview quad. With one finger the user turns it around its parent anchor in
 * quarter turns, and with two fingers resizes it. Select, called for each touch, chooses between
 * turning and zooming. LateUpdate then follows the fingers, snaps to a quarter turn once the drag
 * passes ten degrees, eases to the resting rotation and saves the resulting corner as a
 * preference. The corner records the rest orientation, and UpRight and DownLeft are the sideways
 * ones that get the rotated scale. Initialize must run before any touch, because Select and
 * LateUpdate use game, monitor and state.
 */
using UnityEngine;
using System;

public class VideoPreview : MonoBehaviour {
    public enum Corners { UpLeft = 0, UpRight = 1, DownRight = 2, DownLeft = 3};
    public enum VideoPreviewModes { Off, Selected, Resting, Zoom };
    public Corners corner;
    public VideoPreviewModes mode;
    private Material videoPreviewMaterial;
    private Transform anchor;
    private Game game;
    private Monitor monitor;
    private State state;
    private Vector3 baseScale;
    private float aspectRatio;
    private VideoPreviewModes previousMode;
    /// <summary>
    /// This is the top-left of the quad in world space. SetPosition measures the turning radius
    /// from it.
    /// </summary>
    private Vector2 upperLeftCorner;
    private int finger;
    private int finger2;
    /// <summary>
    /// This is the world length of one screen pixel. It converts drag distances in pixels into arc
    /// length on the turning circle.
    /// </summary>
    private float pixelSize;
    private float angle;
    private float perimeter;
    private float radius;
    private Vector3 restPosition;
    /// <summary>
    /// This is the interpolation factor for easing back. It grows with time and is cleared by
    /// Reset.
    /// </summary>
    private float restDuration;
    private Quaternion restRotation;
    /// <summary>
    /// This is the rotation the current drag started from. Turns and snaps are applied relative to
    /// it.
    /// </summary>
    private Quaternion currentRestRotation;
    private float zoom2FingerDistance;
    private bool isBackgroundDimmed;
    private static float MAX_WIDTH = 0.85f;
    private Vector2 moveStart;
    private Corners quadrant;
    private static int ANGLE_TURN_THRESHOLD = 10;
    private static float BASE_SCREEN_RATIO = 0.6f;

    void Awake () {
        // For an aspect of 1.6: 0.6 * (0.6 / 1.6) = 0.225. The initial size is then 1.6 * 0.85 =
        // 1.36 wide and 1.36 * 0.225 = 0.306 high.
        aspectRatio = BASE_SCREEN_RATIO * (BASE_SCREEN_RATIO / Camera.main.aspect);
        anchor = gameObject.transform.parent.transform;
        ScaleLocal(Camera.main.aspect * MAX_WIDTH, Camera.main.aspect * MAX_WIDTH * aspectRatio);
        baseScale = transform.localScale;
        pixelSize = Camera.main.aspect / Screen.width;
        isBackgroundDimmed = false;
        SetUpperLeftCorner();
        corner = Corners.UpLeft;
        videoPreviewMaterial = GetComponent<MeshRenderer>().material;
        restRotation = transform.rotation;
    }
    
    public void Initialize(Monitor m, Game g){
        monitor = m;
        game = g;
        state = game.state;
        int pref = GetPreferenceVideoPreviewRotation();
        if(pref != (int) corner){
            corner = (Corners) pref;
            // The stored corner index is turned into a z rotation: 1 (UpRight) gives -90°, 2 gives
            // -180°, 3 gives -270°.
            restRotation = restRotation * Quaternion.Euler(0, 0, -90 * pref);
            currentRestRotation = restRotation;
            transform.rotation = restRotation;
            if(corner == Corners.UpRight || corner == Corners.DownLeft){
                ResetScaleToBaseScale(true);
            }
        }
    }

    void Start () {
    }

    void LateUpdate () {
        if(mode == VideoPreviewModes.Selected){
            if(game.gameInput.isTouchMoved[finger]){
                Vector2 move = game.gameInput.touchPosition[finger];
                Vector2 turn = move - moveStart;
                Debug.Log(turn);
                // The dominant drag axis decides the direction. For example, a touch in the UpLeft
                // quadrant dragged mostly rightward turns clockwise.
                bool horizontal = Mathf.Abs(turn.x)>Mathf.Abs(turn.y);
                switch(quadrant){
                    case Corners.UpLeft:
                        if((horizontal && turn.x>0) || (!horizontal && turn.y>0)){
                            TurnCW(move);
                        }else{
                            TurnCCW(move);
                        }
                        break;
                    case Corners.UpRight:
                        if((horizontal && turn.x>0) || (!horizontal && turn.y<0)){
                            TurnCW(move);
                        }else{
                            TurnCCW(move);
                        }
                        break;
                    case Corners.DownRight:
                        if((horizontal && turn.x<0) || (!horizontal && turn.y<0)){
                            TurnCW(move);
                        }else{
                            TurnCCW(move);
                        }
                        break;
                    case Corners.DownLeft:
                        if((horizontal && turn.x<0) || (!horizontal && turn.y>0)){
                            TurnCW(move);
                        }else{
                            TurnCCW(move);
                        }
                        break;
                }
            }
            // Past ten degrees the target snaps a full 90° in the drag's direction. A negative
            // (clockwise) angle moves the corner UpLeft to UpRight to DownRight to DownLeft.
            if(Mathf.Abs(angle) > ANGLE_TURN_THRESHOLD){// Rond er een beetje op af
                restRotation = currentRestRotation * Quaternion.Euler(0, 0, Mathf.Sign(angle) * 90);
                switch(corner){
                    case Corners.UpLeft:
                        if(Mathf.Sign(angle)<0){
                            corner = Corners.UpRight;
                        }else{
                            corner = Corners.DownLeft;
                        }
                        break;
                    case Corners.UpRight:
                        if(Mathf.Sign(angle)<0){
                            corner = Corners.DownRight;
                        }else{
                            corner = Corners.UpLeft;
                        }
                        break;
                    case Corners.DownRight:
                        if(Mathf.Sign(angle)<0){
                            corner = Corners.DownLeft;
                        }else{
                            corner = Corners.UpRight;
                        }
                        break;
                    case Corners.DownLeft:
                        if(Mathf.Sign(angle)<0){
                            corner = Corners.UpLeft;
                        }else{
                            corner = Corners.DownRight;
                        }
                        break;
                }
                mode = VideoPreviewModes.Resting;
            }
            // Lifting the finger before the threshold sends the preview back to the rotation it
            // started from.
            if(game.gameInput.isTouchUp[finger]){
                restRotation = currentRestRotation;
                mode = VideoPreviewModes.Resting;
            }
        }
        if(mode == VideoPreviewModes.Resting){
            // t starts at 0 and grows by the frame time, and Slerp clamps it at 1. So within about
            // a second the rotation reaches restRotation and the equality test below succeeds.
            transform.rotation = Quaternion.Slerp(transform.rotation, restRotation, restDuration);
            restDuration += Time.deltaTime;
            if(transform.rotation == restRotation){
                // A changed orientation needs a rescale, sideways corners using the rotated form.
                // With no change, a dimmed preview that was only tapped closes the dim, unless the
                // touch came from a zoom.
                if(restRotation != currentRestRotation) {
                    if(corner == Corners.UpRight || corner == Corners.DownLeft){
                        if(isBackgroundDimmed){
                            ScaleBasedOnOrientation(true);
                        }else{
                            ResetScaleToBaseScale(true);
                        }
                    }else{
                        if(isBackgroundDimmed){
                            ScaleBasedOnOrientation(false);
                        }else{
                            ResetScaleToBaseScale(false);
                        }
                    }
                }else{
                    if(isBackgroundDimmed && previousMode != VideoPreviewModes.Zoom){
                        OnDimClick();
                    }
                }
                game.ResetAudioActivityTimer();
                mode = VideoPreviewModes.Off;
                // The final corner is stored so Initialize can restore it next time.
                state.SetPreferenceVideoPreviewRotation((int) corner);
                Reset();
            }
        }
        if(mode == VideoPreviewModes.Zoom){
            float newDistance = Vector2.Distance(game.gameInput.touchPosition[finger], game.gameInput.touchPosition[finger2]);
            // The change in finger distance, as a fraction of screen height, is added to both
            // axes. Fingers going from 300 to 500 px apart on a 1000 px screen add 0.2.
            float zoomDistance = (newDistance - zoom2FingerDistance) / Screen.height;
            Vector3 newLocalScale = new Vector3(transform.localScale.x + zoomDistance, transform.localScale.y + zoomDistance, 1);
            // The axis checked is the one lying horizontal on screen: x for upright corners, y for
            // the sideways ones.
            float maxX = corner == Corners.UpLeft || corner == Corners.DownRight ? newLocalScale.x : newLocalScale.y;
            // The size must stay below the screen width and above 70% of the base width. A
            // rejected step leaves zoom2FingerDistance unchanged, so later steps measure from the
            // last accepted distance.
            if(maxX < Camera.main.aspect && maxX > baseScale.x * 0.7){
                transform.localScale = newLocalScale;
                zoom2FingerDistance = newDistance;
                // Growing past the base width dims the background, and shrinking back removes the
                // dim. The flag keeps each happening only once per crossing.
                if(!isBackgroundDimmed && newLocalScale.x > baseScale.x){
                    monitor.AddVideoDimBackground(OnDimClick);
                    isBackgroundDimmed = true;
                }else if(isBackgroundDimmed && newLocalScale.x <= baseScale.x){
                    monitor.CloseDialog();
                    isBackgroundDimmed = false;
                }
            }
            if(game.gameInput.isTouchUp[finger] || game.gameInput.isTouchUp[finger2]){
                restRotation = currentRestRotation;
                mode = VideoPreviewModes.Resting;
                previousMode = VideoPreviewModes.Zoom;
            }
        }
    }
    private void OnDimClick(){
        monitor.CloseDialog();
        if(corner == Corners.UpRight || corner == Corners.DownLeft){
            ResetScaleToBaseScale(true);
        }else{
            ResetScaleToBaseScale(false);
        }
        isBackgroundDimmed = false;
    }
    public void SetPosition(){
        restPosition = new Vector3(upperLeftCorner.x, upperLeftCorner.y, transform.position.z);
        // The radius is the distance from the anchor to the top-left corner, and the perimeter is
        // that circle's circumference. GetAngleOnCircle uses it.
        radius = (new Vector2(anchor.position.x, anchor.position.y) - new Vector2(restPosition.x, restPosition.y)).magnitude;
        perimeter = 2*Mathf.PI*radius;
    }
    
    public void SetPreviewToWebcamTexture(WebCamTexture t, int width, int height){
        videoPreviewMaterial.mainTexture = t;
        ScaleDimension(width, height);
    }
    public void SetPreviewToPlaybackTexture(Texture2D t, int width, int height){
        videoPreviewMaterial.mainTexture = t;
        ScaleDimension(width, height);
    }
    public void ScaleDimension(int width, int height){
        // For 320x240 the ratio is 0.75. The height is kept and the width becomes height / 0.75,
        // so 0.306 gives 0.408. That becomes the new base scale.
        aspectRatio = (float) height / width;
        ScaleLocal(baseScale.y / aspectRatio, baseScale.y);
        baseScale = transform.localScale;
        SetUpperLeftCorner();
    }
    public void ResetScaleToBaseScale(bool isVertical){
        if(isVertical){
            // When sideways, local x takes the base height and y is shrunk by the ratio. The image
            // keeps its proportions, and its on-screen height matches the upright height.
            ScaleLocal(baseScale.y, baseScale.y * aspectRatio);
        }else{
            ScaleLocal(baseScale.x, baseScale.y);
        }
    }
    public void ScaleBasedOnOrientation(bool isVertical){
        if(isVertical){
        }else{
            // If the height exceeds the screen width, both axes shrink by the same factor. A
            // height of 2.0 with an aspect of 1.6 gives a factor of 0.8.
            if(transform.localScale.y > Camera.main.aspect ){
                float compensation =  Camera.main.aspect / transform.localScale.y;
                ScaleLocal(transform.localScale.x * compensation, transform.localScale.y * compensation);
            }
        }
    }
    private void SetUpperLeftCorner(){
        upperLeftCorner = new Vector2(transform.position.x - transform.localScale.x / 2, transform.position.y + transform.localScale.y / 2);
    }
    private void ScaleLocal(float newX, float newY){
        Vector3 scale = transform.localScale;
        scale.x = newX;
        scale.y = newY;
        transform.localScale = scale;
    }

    // Delegate method for Touchstate
    public void Select(int f){
        // A different finger while one is already turning switches to zoom, measured from the two
        // fingers' current distance.
        if(mode == VideoPreviewModes.Selected && f != finger){
            mode = VideoPreviewModes.Zoom;
            finger2 = f;
            zoom2FingerDistance = Vector2.Distance(game.gameInput.touchPosition[finger], game.gameInput.touchPosition[finger2]);
        }else{
            finger = f;
            Reset();
            mode = VideoPreviewModes.Selected;
            monitor.ActivateTransmission();
            moveStart = game.gameInput.touchPosition[finger];
            Vector3 point = game.gameInput.hit.point;
            // The quadrant comes from the world hit point: x below 0 counts as the left side, and
            // y is compared against the preview's centre.
            if(point.x < 0){
                if(point.y > transform.position.y){
                    quadrant = Corners.UpLeft;
                }else{
                    quadrant = Corners.DownLeft;
                }
            }else{
                if(point.y > transform.position.y){
                    quadrant = Corners.UpRight;
                }else{
                    quadrant = Corners.DownRight;
                }
            }
        }
    }
    /// <summary>
    /// This clears the turn progress and snaps the quad to its last resting rotation, which becomes
    /// the start of the next drag.
    /// </summary>
    private void Reset(){
        angle = 0;
        restDuration = 0;
        transform.rotation = restRotation;
        currentRestRotation = restRotation;
        previousMode = VideoPreviewModes.Off;
    }
    
    private void TurnCW(Vector2 move){
        transform.rotation = currentRestRotation * Quaternion.Euler(0, 0, GetAngleOnCircle(-Vector2.Distance(moveStart, move)));
    }
    
    private void TurnCCW(Vector2 move){
        transform.rotation = currentRestRotation * Quaternion.Euler(0, 0, GetAngleOnCircle(Vector2.Distance(moveStart, move)));
    }
    
    private float GetAngleOnCircle(float vectorLength){
        // The arc length becomes degrees. 100 px at 0.001 units per px is 0.1 units, and on a 3.14
        // perimeter that is 11.5°, enough to snap.
        angle = vectorLength * pixelSize / perimeter * 360;
        return angle;
    }
    
    private int GetPreferenceVideoPreviewRotation(){
        int pref = state.GetPreferenceVideoPreviewRotation();
        // -1 means no stored value. The default is UpLeft, or DownRight for Android clients.
        if(pref == -1){
            pref = (int) Corners.UpLeft;
            if(monitor.mode == Monitor.Modes.Client && Application.platform == RuntimePlatform.Android){
                pref = (int) Corners.DownRight;
            }
        }
        // Writing the value back stores the default the first time.
        state.SetPreferenceVideoPreviewRotation(pref);
        return pref;
    }
}
