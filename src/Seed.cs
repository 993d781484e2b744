/*
 * Finds the object named Game(Clone) or instantiates the Game prefab, then initializes it with
 * this scene's mode.
 */
using UnityEngine;

public class Seed : MonoBehaviour {
	public GameObject gamePrefab;
	public Game.Mode mode;
	private Game game;
 
	private void Awake() {
		GameObject existingGame = GameObject.Find("Game(Clone)");
		if(existingGame == null) {
			game = (Instantiate(gamePrefab) as GameObject).GetComponent<Game>();
		} else {
			game = existingGame.GetComponent<Game>();
		}
		game.Initialize(mode);
	}
}
