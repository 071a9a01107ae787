/*
 * Serializable UnityEvent types that carry three floats or one Color, so handlers wired in the
 * Inspector receive them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class HSVChangedEvent : UnityEvent<float, float, float> { }

[Serializable]
public class ColorChangedEvent : UnityEvent<Color> { }
