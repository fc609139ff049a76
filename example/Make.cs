// What both scene builders use: named objects, controls wired to their handlers as the scenes'
// listeners would be, blank materials and the session platform's handlers. No layout, no art.
using System.Collections.Generic;
using System.Linq;
using LorreNix.Parameters;
using LorreNix.PlatformPackage;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Make
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(Transform parent, string name) where T : Component => Obj(name, parent).AddComponent<T>();

    public static GameObject At(this GameObject go, float x, float y, float z) { go.transform.localPosition = new Vector3(x, y, z); return go; }

    /// <summary>A text in English or French by the current language (TranslateText).</summary>
    public static Text Label(string name, Transform parent, string english, string french)
    {
        var go = Obj(name, parent);
        var text = go.AddComponent<Text>();
        var t = go.AddComponent<TranslateText>();
        t.EnglishText = english; t.FrenchText = french;
        return text;
    }

    // The value is set before the listener is added, as a scene holds it.
    public static Slider Range(string name, Transform parent, float min, float max, float value, bool whole, UnityAction<float> changed)
    {
        var s = Obj(name, parent).AddComponent<Slider>();
        s.minValue = min; s.maxValue = max; s.wholeNumbers = whole; s.value = value;
        if (changed != null) s.onValueChanged.AddListener(changed);
        return s;
    }

    /// <summary>A slider block: the SliderBlock and its slider on one object.</summary>
    public static SliderBlock Block(string name, Transform parent, float min, float max, float value, bool whole, UnityAction changed)
    {
        var s = Range(name, parent, min, max, value, whole, v => changed());
        var b = s.gameObject.AddComponent<SliderBlock>();
        b.Slider_AttachedSlider = s;
        return b;
    }

    public static Toggle Switch(string name, Transform parent, bool on, UnityAction<bool> changed)
    {
        var t = Obj(name, parent).AddComponent<Toggle>();
        t.isOn = on;
        if (changed != null) t.onValueChanged.AddListener(changed);
        return t;
    }

    public static Dropdown Choice(string name, Transform parent, IEnumerable<string> options, UnityAction<int> changed)
    {
        var d = Obj(name, parent).AddComponent<Dropdown>();
        d.AddOptions(options.ToList());
        if (changed != null) d.onValueChanged.AddListener(changed);
        return d;
    }

    public static Button Click(string name, Transform parent, params UnityAction[] clicked)
    {
        var b = Obj(name, parent).AddComponent<Button>();
        foreach (var c in clicked) b.onClick.AddListener(c);
        return b;
    }

    public static Material Mat(string name, Color color) => new Material((Shader)null) { name = name, color = color };

    public static AudioClip Clip(string name) => AudioClip.Create(name, 44100 * 60, 2, 44100, false);

    public static ParameterBinding Bind(string id, Object control, ParameterUIComponentType kind, bool director = false) =>
        new ParameterBinding { Id = id, UIComponent = control, UIComponentType = kind, IsDirector = director };

    /// <summary>One CommunicationManagerHandler per environment, in enum order, as children of the activator.</summary>
    public static void Handlers(Transform activator, ParameterBinding[] common, System.Func<Variables.Environment, ParameterBinding[]> own)
    {
        foreach (Variables.Environment e in System.Enum.GetValues(typeof(Variables.Environment)))
            Obj(e + "Link", activator).AddComponent<CommunicationManagerHandler>().CommunicationModules
                .Add(new CommunicationModule { BoundParameters = common.Concat(own(e)).ToList() });
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    public static void Field(object target, string name, object value) =>
        target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
}
