// Stand-in for the Unity engine: renderers, materials, audio, animation, particles, text, the
// camera and the UI. Nothing is drawn or heard: each holds the state that the code sets and reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color = Color.white;

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out var value) ? value : 0; }

        public void SetColor(string propertyName, Color value)
        {
            // Only the "_Color" name is kept and other colour names are ignored, whereas Unity
            // stores a colour under any property name.
            if (propertyName == "_Color") color = value;
        }
    }

    public class Renderer : Component
    {
        public Material[] materials = { new Material() };
        /// <summary>
        /// This hands back the shared first material, whereas Unity's renderer.material copies the
        /// material for this renderer on first access.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials[0] = value; } }
    }

    public class LineRenderer : Renderer
    {
        private readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Its time runs on while it plays; Pause keeps the time, Stop rewinds it.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; time = 0; }

        internal void Advance(float deltaTime)
        {
            time += deltaTime;
            if (clip == null || time < clip.length) return;
            time = 0;
            isPlaying = loop;
        }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        private AnimationClip playing;

        public bool Play() { playing = clip; return clip != null; }
        /// <summary>
        /// The clip counts as playing from Play onward and never ends here, whereas Unity stops a
        /// clip that does not loop after its length.
        /// </summary>
        public bool IsPlaying(string name) { return playing != null && playing.name == name; }
    }

    public class ParticleSystem : Component
    {
        public float duration = 5;

        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Engine.Live<Camera>().FirstOrDefault(c => c.tag == "MainCamera" && c.enabled && !c.destroyed && c.gameObject.activeInHierarchy); }
        }
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { listeners.ToList().ForEach(l => l()); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { listeners.ToList().ForEach(l => l(arg0)); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>A change of value fires onValueChanged, as the user's drag does.</summary>
    public class Slider : Behaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        private float current;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float value
        {
            get { return current; }
            set
            {
                // The value is not clamped to a range or rounded to whole numbers, as Unity's
                // slider does.
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>The host part's click: only an active, interactable button answers.</summary>
        public void Click()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }
}
