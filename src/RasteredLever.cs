using UnityEngine;

/// <summary>
/// Horizontal lever that snaps to sixteenths of its width, drives sensitivity or volume, and keeps
/// the stored preference in step.
/// </summary>
public class RasteredLever : MonoBehaviour {
    public enum LeverType{
        Sensitivity,
        Volume
    };
    private enum Modes { Off, Selected };
    private static float RASTER_STEPS = 16;
    /// <summary>
    /// One step is 1/16 = 0.0625 of the lever's travel.
    /// </summary>
    public static float RASTER = 1 / RASTER_STEPS;
    
	public int pos;//De huidige positie, die kan worden geraadpleegd en worden gezet door het monitorscript
    // 1. Geef een touchstate notifier bij die touches stuurt die op de hendel zijn geland
    // 2. De hendel documenteert fingerid en zet zich in selected
    // 3. De hendel kijkt in updae of het aangeraakt wordt, update zijn positie maar wel eerst z'n offset rekening houdend
    private int finger;
    private RasteredLever.Modes mode;
    private Game game;
    private State state;
    // Landmark om de juiste pixelwaarden te berekenen
    private Vector3 lowerLeftInPixel;
    private float widthInPixel;
    // Refererende objecten
    private AudioManager audioManager;
    private LeverType type;

	void Awake () {
        mode = Modes.Off;
	}
    public void Initialize(LeverType t, int p, Vector3 lowerLeft, float width){
        type = t;
        pos = p;
        lowerLeftInPixel = lowerLeft;
        widthInPixel = width;
    }
    /// <summary>
    /// A Sensitivity lever needs this before Start, because Start writes the preference and sends
    /// the position.
    /// </summary>
    public void Initialize(State s, AudioManager aM){
        // Alleen nog gebruikt door het audiomanager object(culprit!)
        audioManager = aM;
        state = s;
    }
	// Use this for initialization
	void Start () {
        game = (Game) GameObject.Find("/Game(Clone)").GetComponent("Game");
        // Start applies the initial position through the local path, so it is saved and sent once.
        SetPositionLocally(pos);
	}
	// Update is called once per frame
	void Update () {
        if(mode == Modes.Selected){
            if(game.gameInput.isTouchMoved[finger]){
                // Touch x becomes a fraction of the width: left edge 100, width 320 and touch at
                // 260 give 0.5, which is step 8.
                float move = Mathf.Clamp((game.gameInput.touchPosition[finger].x - lowerLeftInPixel.x) / widthInPixel, 0, 1);
                // Ends are clamped to steps 1 through 15.
                pos = (int) Mathf.Clamp(Mathf.Round(move / RASTER), 1, 15);
                SetPositionLocally(pos);
            }
            if(game.gameInput.isTouchUp[finger]){
                mode = Modes.Off;
            }
        }
	}
    public void Select(int f){
        finger = f;
        mode = Modes.Selected;
    }
    private void SetPositionLocally(int position){
        SetPosition(position);
        if(type == LeverType.Sensitivity){
            state.SetPreferenceSensitivityKnobPos(position);
            audioManager.SendSensitivityKnobPos(position);
        }else if(type == LeverType.Volume){
            state.SetPreferenceVolumeKnobPos(position);
        }
    }
    private void SetPosition(int position){
        Vector3 p = transform.localPosition;
        // Step 8 gives x = -0.5 + 8/16 = 0, the centre of the parent.
        p.x = -0.5f + (position / RASTER_STEPS);
        transform.localPosition = p;
        
        if(type == LeverType.Sensitivity){
            audioManager.SetSensitivity(position, position * RASTER);
        }else if(type == LeverType.Volume){
            // 15 volume steps
            audioManager.SetVolume(position * (1f / 15f));
        }
    }
    /// <summary>
    /// A remote position is applied without saving or sending it again, so it does not echo back.
    /// </summary>
    public void SetPositionRemotely(int position){
        pos = position;
        SetPosition(position);
    }
}
