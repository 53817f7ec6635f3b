using UnityEngine;
using UnityEngine.Events;

/// <summary>Raised with a recorded microphone clip.</summary>
public class MicrophoneEvent : UnityEvent<AudioClip>
{
}
