// GUI built in code from quads and text meshes: containers, buttons, labels, dims, dropdowns, radios, text inputs.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every element is a quad; touchable ones carry a GUITouch, which GameInput's raycast reaches
/// through Select and which Press records. Update then fires the element's delegate when that
/// finger lifts without a drag. Containers, dims and text inputs are addressed by their index in
/// the public lists.
/// </summary>
public class MyGUI : MonoBehaviour {
	public enum GUIAlignment { Left, Center, Right, Top, Bottom }
	public enum GUIBackground { Quad, NinePatch, QuadWithCollider }

	// Height of one text line at text scale 1, in screen heights.
	private static float TEXT_HEIGHT = 0.2f;
	// Elements sit this far in front of their container, texts and icons as far again.
	private static float ELEMENT_Z = 0.1f;
	private static float DIALOG_Z = 10f;
	private static float BLEND_HEIGHT = 0.05f;
	/// <summary>
	/// A press becomes a drag once the finger is more than this many pixels from where it began; a
	/// drag never fires the element.
	/// </summary>
	private static float DRAG_PIXELS = 10f;

	public List<Container> containers = new List<Container>();
	public List<GameObject> dims = new List<GameObject>();
	public List<TextInput> textInputs = new List<TextInput>();
	private GameInput gameInput;
	/// <summary>
	/// Only one element is pressed at a time; a new Press replaces it, and Update clears it on
	/// lift.
	/// </summary>
	private GUITouch pressed;
	private int pressedFinger;
	private Vector2 pressStart;
	private Vector2 pressLast;
	private bool isDragging;
	private TouchDelegate focusClose;

	public void Initialize(Game g, GameInput input) {
		gameInput = input;
	}

	public static void CenterOnScreen(Transform t) {
		Vector3 c = Camera.main.transform.position;
		t.position = new Vector3(c.x, c.y, t.position.z);
	}

	public static void ResizeToScreenSize(Transform t) {
		float height = Camera.main.orthographicSize * 2;
		// orthographicSize is half the visible height, so the scale is the visible area in world
		// units; e.g. size 1 at aspect 1.5 gives 3 by 2.
		t.localScale = new Vector3(height * Camera.main.aspect, height, 1);
	}

	public static void SetUV(GameObject g, Rect uv) {
		Mesh3D.SetUVMapping(g.GetComponent<MeshFilter>().mesh, new Vector2(uv.x, uv.y), new Vector2(uv.xMax, uv.yMax));
	}

	public Vector3 GetSize() {
		return transform.localScale;
	}

	public Vector3 GetCenter() {
		return transform.position;
	}

	public void SetGameInputZLevel(float z) {
		gameInput.SetZLevel(z);
	}

	public void ResetGameInputZLevel() {
		gameInput.ResetZLevel();
	}

	/// <summary>
	/// Closes the open keyboard or dropdown dialog and forgets a pressed element.
	/// </summary>
	public void DeleteGUIInFocus() {
		// focusClose is cleared before close runs, so a close that calls back here or sets a new
		// focus is not undone or run twice.
		TouchDelegate close = focusClose;
		focusClose = null;
		pressed = null;
		if(close != null) {
			close();
		}
	}

	// An element takes effect when its finger lifts without dragging; a drag scrolls its container.
	public void Press(GUITouch t, int finger) {
		pressed = t;
		pressedFinger = finger;
		pressStart = pressLast = gameInput.touchPosition[finger];
		isDragging = false;
	}

	void Update() {
		if(pressed == null) {
			return;
		}
		Vector2 p = gameInput.touchPosition[pressedFinger];
		if(gameInput.isTouchMoved[pressedFinger]) {
			// |= keeps a drag a drag until the lift; e.g. a start at (100, 200) and a move to
			// (106, 208) is exactly 10 pixels, not over the limit, so still a tap.
			isDragging |= (p - pressStart).magnitude > DRAG_PIXELS;
			if(isDragging && pressed.scroll != null) {
				// Pixels become world units through the visible height: with orthographicSize 1
				// and an 800-pixel screen, 40 pixels up scroll 0.1, and Container.Scroll clamps
				// the result.
				pressed.scroll.Scroll((p.y - pressLast.y) * Camera.main.orthographicSize * 2 / Screen.height);
			}
			pressLast = p;
		}
		if(gameInput.isTouchUp[pressedFinger]) {
			// pressed is cleared before the delegate runs, so the delegate may press, open or
			// close elements freely; labels and backgrounds have no delegate.
			GUITouch t = pressed;
			pressed = null;
			if(!isDragging && t.touch != null) {
				t.touch();
			}
		}
	}

	public int AddContainer() {
		return NewContainer(transform, GetSize(), GetCenter(), true, false);
	}

	/// <summary>
	/// isFixedSize false: center is the top middle and the height grows with the stacked elements.
	/// </summary>
	public int AddContainer(int parent, Vector3 size, Vector3 center, bool isFixedSize) {
		// A stacked container is top-anchored, a fixed one centre-anchored; either is parented to
		// the parent's content so it scrolls with a scrollable parent.
		return NewContainer(containers[parent].content, size, center, isFixedSize, !isFixedSize);
	}

	public int AddContainer(int parent, Vector3 size, Vector2 center, bool isFixedSize) {
		return AddContainer(parent, size, new Vector3(center.x, center.y, containers[parent].transform.position.z), isFixedSize);
	}

	public int AddContainer(int parent, Vector3 size, Vector3 center, TouchDelegate touch, GUIBackground background, int atlas, Rect uv, bool isFixedSize) {
		int i = AddContainer(parent, size, center, isFixedSize);
		Container c = containers[i];
		// c.top - size.y / 2 puts the background's centre at the given centre for a fixed
		// container, or half its height below the given top for a stacked one.
		c.background = AddQuad("Background", c.transform, new Vector3(center.x, c.top - size.y / 2, center.z), size, uv);
		// Quad leaves the background untouchable, so a raycast passes through to whatever is
		// behind it.
		c.background.collider.enabled = background != GUIBackground.Quad;
		AddTouch(c.background, touch, c);
		return i;
	}

	/// <summary>
	/// top is the top middle of the window; the window keeps size.y and its elements scroll by a drag.
	/// </summary>
	public int AddContainerScrollable(int parent, Vector3 size, Vector2 top, GUIBackground background, int atlas, Rect uv, int atlasTop, Rect uvBlendTop, int atlasBottom, Rect uvBlendBottom) {
		float z = containers[parent].transform.position.z;
		int i = NewContainer(containers[parent].content, size, new Vector3(top.x, top.y, z), true, true);
		Container c = containers[i];
		c.isScrollable = true;
		c.background = AddQuad("Background", c.transform, new Vector3(top.x, top.y - size.y / 2, z), size, uv);
		AddTouch(c.background, null, c);
		// Elements go under this separate child, which Scroll moves, while the background and the
		// fade strips stay fixed on the container.
		GameObject content = new GameObject("Content");
		content.transform.position = c.transform.position;
		content.transform.parent = c.transform;
		c.content = content.transform;
		Vector3 blendSize = new Vector3(size.x, BLEND_HEIGHT, 1);
		// Three element steps in front, ahead of elements and their texts and icons, with
		// colliders off so touches reach the elements below.
		AddQuad("BlendTop", c.transform, new Vector3(top.x, top.y - BLEND_HEIGHT / 2, z - 3 * ELEMENT_Z), blendSize, uvBlendTop).collider.enabled = false;
		AddQuad("BlendBottom", c.transform, new Vector3(top.x, top.y - size.y + BLEND_HEIGHT / 2, z - 3 * ELEMENT_Z), blendSize, uvBlendBottom).collider.enabled = false;
		return i;
	}

	public void AddButton(int container, Vector3 size, TouchDelegate touch, GUIAlignment hAlign, float hOffset, GUIAlignment vAlign, float vOffset, Rect uv, int atlas) {
		Container c = containers[container];
		AddTouch(AddQuad("Button", c.content, Align(c, size, hAlign, hOffset, vAlign, vOffset), size, uv), touch, c);
	}

	/// <summary>
	/// Label of a given size, placed like a button.
	/// </summary>
	public void AddLabel(string text, int container, Vector3 size, GUIAlignment hAlign, float hOffset, GUIAlignment vAlign, float vOffset, float margin, float textScale, GUIBackground background, Rect uv, int atlas) {
		Container c = containers[container];
		Vector3 p = Align(c, size, hAlign, hOffset, vAlign, vOffset);
		GameObject g = AddQuad("Label", c.content, p, size, uv);
		AddTouch(g, null, c);
		AddText(g, text, GUIAlignment.Center, new Vector3(p.x, p.y, p.z - ELEMENT_Z), textScale * TEXT_HEIGHT, size.x - 2 * margin);
	}

	/// <summary>
	/// Label stacked below the container's last element, as wide as the container.
	/// </summary>
	public void AddLabel(string text, int container, GUIAlignment hAlign, GUIBackground background, float hOffset, float margin, float textScale, int atlas, Rect uv) {
		TextMesh textMesh;
		Stack("Label", text, container, hAlign, hOffset, Margins(margin, 0), textScale, 0, uv, out textMesh);
	}

	/// <summary>
	/// Stacked label with an icon in its left margin; margins are left, right, top, bottom.
	/// </summary>
	public void AddImageLabel(string text, int container, GUIAlignment hAlign, GUIBackground background, float hOffset, Vector4 margins, float textScale, int atlas, Rect uv, int iconAtlas, Rect uvIcon, float iconSize) {
		TextMesh textMesh;
		GameObject g = Stack("ImageLabel", text, container, hAlign, hOffset, margins, textScale, iconSize, uv, out textMesh);
		// minHeight iconSize keeps the row at least as tall as the icon, which is centred in the
		// left margin.
		AddIcon(g, uvIcon, new Vector3(iconSize, iconSize, 1), Left(g) + margins.x / 2);
	}

	public int AddDim(int container, TouchDelegate touch) {
		Container c = containers[container];
		// Covers the whole GUI at the container's own z with the full texture tinted
		// half-transparent black, and takes touches like any element.
		GameObject dim = AddQuad("Dim", c.content, new Vector3(GetCenter().x, GetCenter().y, c.transform.position.z), GetSize(), new Rect(0, 0, 1, 1));
		dim.renderer.material.color = new Color(0, 0, 0, 0.5f);
		AddTouch(dim, touch, c);
		dims.Add(dim);
		return dims.Count - 1;
	}

	/// <summary>
	/// Shows the selected option; a touch opens a radio dialog that open fills and whose choice goes to select.
	/// </summary>
	public void AddDropdown(string[] options, int selected, int container, GUIAlignment hAlign, GUIBackground background, float hOffset, float margin, float textScale, int atlas, Rect uv, DropdownDelegate select, DropdownOpenDelegate open, Rect uvOpen, int atlasOpen) {
		TextMesh textMesh;
		float lineHeight = textScale * TEXT_HEIGHT;
		// An out-of-range selected index shows empty text; the right margin keeps one line height
		// plus margin free for the open icon.
		GameObject g = Stack("Dropdown", selected < options.Length ? options[selected] : "", container, hAlign, hOffset, Margins(margin, lineHeight + margin), textScale, 0, uv, out textMesh);
		AddIcon(g, uvOpen, new Vector3(lineHeight, lineHeight, 1), Right(g) - margin - lineHeight / 2);
		g.GetComponent<GUITouch>().touch = delegate { OpenDropdown(options, textMesh, select, open); };
	}

	private void OpenDropdown(string[] options, TextMesh shown, DropdownDelegate select, DropdownOpenDelegate open) {
		float z = transform.position.z - DIALOG_Z;
		int dialog = NewContainer(transform, GetSize(), new Vector3(GetCenter().x, GetCenter().y, z), true, false);
		GameObject dialogObject = containers[dialog].gameObject;
		// Destroying the dialog object removes its dim and box with it; a touch on the dim and a
		// choice both end here.
		TouchDelegate close = delegate {
			focusClose = null;
			Destroy(dialogObject);
			ResetGameInputZLevel();
		};
		SetGameInputZLevel(dims[AddDim(dialog, close)].transform.position.z);
		int box = AddContainer(dialog, new Vector3(GetSize().x * 0.85f, GetSize().y * 0.75f, 1), new Vector3(GetCenter().x, GetCenter().y + 0.3f, z - 2), false);
		RadioBox radioBox = new RadioBox();
		// A choice calls select, then updates the text of the dropdown that opened this dialog,
		// then closes the dialog.
		DropdownDelegate choose = delegate(int id) {
			select(id);
			shown.text = options[id];
			close();
		};
		focusClose = close;
		// open fills box with radios tied to choose and radioBox, and must return the id whose
		// icon starts on.
		radioBox.SetSelected(open(box, choose, radioBox));
	}

	public void AddRadio(string text, int container, GUIAlignment hAlign, GUIBackground background, float hOffset, float margin, float textScale, int atlas, Rect uv, DropdownDelegate select, int id, Rect uvOn, Rect uvOff, RadioBox radioBox) {
		TextMesh textMesh;
		float lineHeight = textScale * TEXT_HEIGHT;
		Vector4 margins = Margins(margin, margin);
		// The left margin grows by a line height plus margin for the radio icon; e.g. margin
		// 0.0125 and text scale 0.5 give 0.125, the icon spanning 0.0125 to 0.1125 from the left
		// edge.
		margins.x += lineHeight + margin;
		GameObject g = Stack("Radio", text, container, hAlign, hOffset, margins, textScale, 0, uv, out textMesh);
		GameObject icon = AddIcon(g, uvOff, new Vector3(lineHeight, lineHeight, 1), Left(g) + margin + lineHeight / 2);
		radioBox.Add(id, icon, uvOn, uvOff);
		// A touch lights this id's icon and dims the others in the same RadioBox before select
		// runs.
		g.GetComponent<GUITouch>().touch = delegate {
			radioBox.SetSelected(id);
			select(id);
		};
	}

	/// <summary>
	/// A touch opens the keyboard; the typed text, cut to maxLength, is shown and handed to done.
	/// </summary>
	public int AddTextInput(string text, int container, GUIAlignment hAlign, GUIBackground background, float hOffset, float margin, float textScale, int atlas, Rect uv, int atlasInput, Rect uvInput, int atlasCursor, Rect uvCursor, int atlasOpen, Rect uvOpen, int maxLength, TextInputDelegate done) {
		TextMesh textMesh;
		float lineHeight = textScale * TEXT_HEIGHT;
		GameObject g = Stack("TextInput", text, container, hAlign, hOffset, Margins(margin, lineHeight + margin), textScale, 0, uv, out textMesh);
		AddIcon(g, uvOpen, new Vector3(lineHeight, lineHeight, 1), Right(g) - margin - lineHeight / 2);
		TextInput input = g.AddComponent<TextInput>();
		input.textMesh = textMesh;
		// The cursor is a tenth of a line wide and starts hidden, its centre a margin left of the
		// open icon's left edge.
		input.cursor = AddIcon(g, uvCursor, new Vector3(lineHeight * 0.1f, lineHeight, 1), Right(g) - 2 * margin - lineHeight);
		input.cursor.renderer.enabled = false;
		input.maxLength = maxLength;
		input.uvField = uv;
		input.uvOpen = uvInput;
		input.onDone = done;
		g.GetComponent<GUITouch>().touch = delegate {
			// Closes any other focused dialog or input first, then makes this input's Close the
			// one DeleteGUIInFocus runs.
			DeleteGUIInFocus();
			focusClose = input.Close;
			input.Open();
		};
		textInputs.Add(input);
		return textInputs.Count - 1;
	}

	private int NewContainer(Transform parent, Vector3 size, Vector3 position, bool isFixedSize, bool isTopAnchored) {
		GameObject g = new GameObject("Container " + containers.Count);
		g.transform.position = position;
		g.transform.parent = parent;
		Container c = g.AddComponent<Container>();
		c.size = size;
		c.isFixedSize = isFixedSize;
		// A centre-anchored container's top is half its height above the position; e.g. height 2
		// at y 0 gives top 1.
		c.top = isTopAnchored ? position.y : position.y + size.y / 2;
		c.content = g.transform;
		containers.Add(c);
		return containers.Count - 1;
	}

	private GameObject Stack(string name, string text, int container, GUIAlignment hAlign, float hOffset, Vector4 margins, float textScale, float minHeight, Rect uv, out TextMesh textMesh) {
		Container c = containers[container];
		float lineHeight = textScale * TEXT_HEIGHT;
		// Height example: text scale 0.5 gives line height 0.1; two lines give 0.2, plus top and
		// bottom margins of 0.0125 gives 0.225.
		float height = Mathf.Max(lineHeight * text.Split('\n').Length, minHeight) + margins.z + margins.w;
		float width = c.GetSize().x;
		// Adding c.scroll cancels the content's current scroll offset, so the element lands at its
		// unscrolled place in the stack and moves with later scrolls.
		Vector3 p = new Vector3(c.transform.position.x + hOffset, c.top - c.stackHeight - height / 2 + c.scroll, c.transform.position.z - ELEMENT_Z);
		c.stackHeight += height;
		GameObject g = AddQuad(name, c.content, p, new Vector3(width, height, 1), uv);
		AddTouch(g, null, c);
		float x = hAlign == GUIAlignment.Left ? p.x - width / 2 + margins.x : (hAlign == GUIAlignment.Right ? p.x + width / 2 - margins.y : p.x);
		// The text's y moves by half of bottom minus top margin, centring it between them; the
		// width left after the side margins bounds its size.
		textMesh = AddText(g, text, hAlign, new Vector3(x, p.y + (margins.w - margins.z) / 2, p.z - ELEMENT_Z), lineHeight, width - margins.x - margins.y);
		c.Clip();
		return g;
	}

	private Vector3 Align(Container c, Vector3 size, GUIAlignment hAlign, float hOffset, GUIAlignment vAlign, float vOffset) {
		Vector3 cs = c.GetSize();
		Vector3 cc = c.GetCenter();
		// Left: e.g. container centre 0, width 2, element width 0.5, offset 0.1 gives x = -1 + 0.1
		// + 0.25 = -0.65; Right mirrors this, any other value adds the offset to the centre.
		// Vertical alignment works the same way.
		float x = hAlign == GUIAlignment.Left ? cc.x - cs.x / 2 + hOffset + size.x / 2 : (hAlign == GUIAlignment.Right ? cc.x + cs.x / 2 - hOffset - size.x / 2 : cc.x + hOffset);
		float y = vAlign == GUIAlignment.Top ? cc.y + cs.y / 2 - vOffset - size.y / 2 : (vAlign == GUIAlignment.Bottom ? cc.y - cs.y / 2 + vOffset + size.y / 2 : cc.y + vOffset);
		return new Vector3(x, y, cc.z - ELEMENT_Z);
	}

	private static Vector4 Margins(float margin, float right) {
		return new Vector4(margin, right, margin, margin);
	}

	private static float Left(GameObject g) {
		return g.transform.position.x - g.transform.lossyScale.x / 2;
	}

	private static float Right(GameObject g) {
		return g.transform.position.x + g.transform.lossyScale.x / 2;
	}

	private GameObject AddQuad(string name, Transform parent, Vector3 position, Vector3 size, Rect uv) {
		GameObject q = GameObject.CreatePrimitive(PrimitiveType.Quad);
		q.name = name;
		q.transform.position = position;
		// Scale is set before parenting; assigning parent keeps world position and scale, so sizes
		// stay in world units under the scaled GUI root.
		q.transform.localScale = new Vector3(size.x, size.y, 1);
		q.transform.parent = parent;
		SetUV(q, uv);
		return q;
	}

	private GameObject AddIcon(GameObject element, Rect uv, Vector3 size, float x) {
		Vector3 p = element.transform.position;
		GameObject icon = AddQuad("Icon", element.transform, new Vector3(x, p.y, p.z - ELEMENT_Z), size, uv);
		icon.collider.enabled = false;
		return icon;
	}

	/// <summary>
	/// A text wider than maxWidth is made smaller, taking a glyph as half as wide as a line is high.
	/// </summary>
	private TextMesh AddText(GameObject element, string text, GUIAlignment hAlign, Vector3 position, float lineHeight, float maxWidth) {
		GameObject g = new GameObject("Text");
		g.transform.position = position;
		g.transform.parent = element.transform;
		g.AddComponent<MeshRenderer>();
		TextMesh textMesh = g.AddComponent<TextMesh>();
		textMesh.text = text;
		textMesh.anchor = hAlign == GUIAlignment.Left ? TextAnchor.MiddleLeft : (hAlign == GUIAlignment.Right ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
		textMesh.alignment = hAlign == GUIAlignment.Left ? TextAlignment.Left : (hAlign == GUIAlignment.Right ? TextAlignment.Right : TextAlignment.Center);
		int longest = 1;
		foreach(string line in text.Split('\n')) {
			longest = Mathf.Max(longest, line.Length);
		}
		// e.g. line height 0.1, width 0.5 and a 20-character line: 0.5 / (20 * 0.5) = 0.05, half
		// the line height; an empty text counts as one character.
		textMesh.characterSize = Mathf.Min(lineHeight, maxWidth / (longest * 0.5f));
		return textMesh;
	}

	private void AddTouch(GameObject g, TouchDelegate touch, Container c) {
		GUITouch t = g.AddComponent<GUITouch>();
		t.gui = this;
		t.touch = touch;
		// Only elements of a scrollable container get it, so a drag anywhere on them, background
		// included, scrolls that container.
		t.scroll = c.isScrollable ? c : null;
	}
}

/// <summary>
/// On every touchable quad of MyGUI: hands its touch to the GUI.
/// </summary>
public class GUITouch : MonoBehaviour {
	public MyGUI gui;
	public TouchDelegate touch;
	public Container scroll;

	public void Select(int finger) {
		gui.Press(this, finger);
	}
}
