namespace Overlay;

/// <summary>Marshals a one-string call to the UI thread (OverlayForm.AppendLine).</summary>
public delegate void StringInvoker(string text);
