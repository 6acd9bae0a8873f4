namespace Cyritor.Revit.ExternalEventHandler;

/// <summary>
/// How a viewpoint is shown: Custom also applies its visual states (colours, transparency, visibility, selection).
/// </summary>
public enum ViewpointVisualMode { Custom }
