/*
 * Shows a modal dialog that survives scene loads. Initialize puts the game into Dialog mode and
 * attaches a loading or credits section under Frame. Start plays the fall-in animation, and Remove
 * plays the move-up animation.
 */
using UnityEngine;

public class Dialog : MonoBehaviour {
	public enum DialogType {
		Loading,
		Credits
	};
	
	public GameObject dialogLoading;
	public GameObject dialogCredits;
	
	private State state;
	private Game game;
	
	private DialogType type;

	private GameObject activeSection;

	
	void Awake() {
		GameObject.DontDestroyOnLoad(this);
	}

	public void Initialize(DialogType t, Game g, GameInput gI) {
		type = t;
		game = g;
		state = game.state;

		game.state.gameMode = Game.Mode.Dialog;

		// The absolute path only matches a root object named Dialog(Clone); if it is not found,
		// frameObject is null and the parenting below fails.
		GameObject frameObject = GameObject.Find("/Dialog(Clone)/Frame");
		
		switch(type) {
			case DialogType.Loading:
				activeSection = Instantiate(dialogLoading) as GameObject;
				break;
			case DialogType.Credits:
				activeSection = Instantiate(dialogCredits) as GameObject;
				break;
		}

		activeSection.transform.parent = frameObject.transform;
	}
	
	void Start () {
		animation.Play("FallDownDialog");
	}

	public void InitializeCredits() {
		// Call only after Initialize with Credits, because this lookup expects the credits section
		// to be instantiated under Frame.
		transform.Find("Frame/DialogCredits(Clone)/Text").GetComponent<TextMesh>().text = "Kids Play, Puzzle and Paint\nby Brightfield Games\n\nIdea, Programming, Music\nJonas Miller\n\nArtwork\nPeter Lang, Jonas Miller et al.\n\nText & Dialogs\nTom Becker, Jonas Miller\n\nSounds\nsoundfan of freesound.org\nJonas Miller";
	}

	public bool Remove() {
		bool res = false;
		switch(type) {
		case DialogType.Loading:
			res = true;
			break;
		default:
			res = true;
			break;
		}

		if(res) {
			if(!state.jniBridge.IsProductAcquired(0))
				state.ShowAd();
			
			animation.Play("MoveUpDialog");
		}
		
		return res;
	}
	
	public void MovedUp() {
		Destroy (gameObject);		
	}

	public void FallenDown() {
	}

	public void NonGUIClick() {
		// Only credits dialogs close on a non-GUI click, and the game then returns to Menu mode.
		if(type == DialogType.Credits) {
			Remove();
			state.gameMode = Game.Mode.Menu;
		}
	}
}
