// Delegates that MyGUI calls back when its elements are touched, chosen or edited.
public delegate void TouchDelegate();
public delegate void DropdownDelegate(int id);
public delegate void TextInputDelegate(string text);
public delegate int DropdownOpenDelegate(int containerID, DropdownDelegate dropdownSelect, RadioBox rB);
