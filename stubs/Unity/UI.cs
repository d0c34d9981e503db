// Stand-in for Unity's events, its UI package (UnityEngine.UI), TextMeshPro (TMPro) and the plain
// device and renderer components (camera, canvas, audio, particles, video, animator, textures).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToList()) a(arg0); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
    public class Camera : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying is set once and never turns false when the clip would end, unlike Unity's; a
        /// null clip gives false. ParticleSystem.Play and VideoPlayer.Play keep their flag the same
        /// way.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) => isPlaying = oneShot != null;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public abstract void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, List<StateMachineBehaviour>> behaviours = new Dictionary<string, List<StateMachineBehaviour>>();

        /// <summary>The state the controller starts in or last played.</summary>
        public string state = "";

        /// <summary>
        /// A plain multiply-and-add hash, so its values differ from Unity's Animator.StringToHash
        /// and match only other hashes made here.
        /// </summary>
        public static int StringToHash(string name) => name.Aggregate(17, (h, ch) => h * 31 + ch);

        /// <summary>Puts a behaviour on a state, as the animator controller asset holds it.</summary>
        public void AddBehaviour(string stateName, StateMachineBehaviour behaviour)
        {
            if (!behaviours.ContainsKey(stateName)) behaviours[stateName] = new List<StateMachineBehaviour>();
            behaviours[stateName].Add(behaviour);
        }

        public void Play(string stateName) => Play(stateName, 0);

        public void Play(string stateName, int layer)
        {
            // The state changes and OnStateExit runs at once inside Play, while Unity switches
            // states during its next animator update.
            string left = state;
            state = stateName;
            if (left == stateName) return;
            var info = new AnimatorStateInfo { shortNameHash = StringToHash(left) };
            if (behaviours.TryGetValue(left, out var exits))
                foreach (StateMachineBehaviour b in exits.ToList())
                    try { b.OnStateExit(this, info, layer); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored; only the size is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from PNG or JPEG data; data that is neither gives Unity's 8x8 error texture.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the image size is read from the header and no pixels are decoded, unlike
            // Unity's LoadImage.
            int w = 0, h = 0;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { h = (data[i + 5] << 8) | data[i + 6]; w = (data[i + 7] << 8) | data[i + 8]; break; }
                    i += 2 + len;
                }
            }
            bool ok = w > 0 && h > 0;
            width = ok ? w : 8;
            height = ok ? h : 8;
            return ok;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit arguments are ignored; only the texture and rect are kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url = "";
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = !string.IsNullOrEmpty(url);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        /// <summary>The height its lines take at its font size.</summary>
        public float preferredHeight => text.Split('\n').Length * fontSize * 1.15f;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        public bool isFocused { get; private set; }
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void Select() => isFocused = true;
        public void ActivateInputField() => isFocused = true;
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField] string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

// Namespaces that some scripts name and use nothing from; each holds one type so that it exists.
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On } }
namespace UnityEngine.Playables { public enum DirectorWrapMode { Hold, Loop, None } }
namespace DG.Tweening { public enum Ease { Unset, Linear } }
namespace DG.Tweening.Core.Easing { public enum EaseDirection { In, Out, InOut } }
