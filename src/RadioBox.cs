// Group of radios in one dropdown dialog: shows which one is on.
using UnityEngine;
using System.Collections.Generic;

public class RadioBox {
	private List<int> ids = new List<int>();
	private List<GameObject> icons = new List<GameObject>();
	private Rect on;
	private Rect off;

	public void Add(int id, GameObject icon, Rect uvOn, Rect uvOff) {
		ids.Add(id);
		icons.Add(icon);
		on = uvOn;
		off = uvOff;
	}

	public void SetSelected(int id) {
		for(int i = 0; i < ids.Count; i++) {
			MyGUI.SetUV(icons[i], ids[i] == id ? on : off);
		}
	}
}
