// A plain stand-in for the Unity engine: UI texts, images and buttons, sprites, and audio.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A blank placeholder with a name.
    public class Sprite : Object
    {
    }

    // A blank placeholder with a name.
    public class AudioClip : Object
    {
    }

    // Logs and keeps the clip it played, in place of the sound device.
    public class AudioSource : Component
    {
        public AudioClip playedClip;

        public void PlayOneShot(AudioClip clip)
        {
            playedClip = clip;
            Debug.Log("Playing " + clip.name);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> exposed = new Dictionary<string, float>();

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);

            public void RemoveAllListeners() => listeners.Clear();

            public void Invoke() => new List<Action>(listeners).ForEach(call => call());
        }
    }
}

// Guest.cs names these two namespaces; each holds the one type that makes it exist.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
