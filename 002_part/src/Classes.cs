using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Without [Serializable], fields of this event type do not show in the Inspector.
/// </summary>
public class HSVChangedEvent : UnityEvent<float, float, float> { }

[Serializable]
public class ColorChangedEvent : UnityEvent<Color> { }
