/// <summary>
/// Callback signatures: one with no arguments, and others carrying keyboard text, a Rect and cursor
/// text.
/// </summary>
public delegate void Callback();
public delegate void CallbackCompleteKeyboard(string text);
public delegate void CallbackKeyboardPosition(UnityEngine.Rect height);
public delegate void CallbackUpdateKeyboard(string text, string cursor);
