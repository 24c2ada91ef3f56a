/*
 * Shows the audio settings panel inside the parent document's Container element while this
 * component is enabled, and ties five volume sliders to AudioManager. OnEnable swaps the panel in
 * and loads the saved values into the sliders. Slider changes then set volumes live, and OnDisable
 * empties the container and saves the settings.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIAudioControl : MonoBehaviour
{
    [SerializeField] private UIDocument parentDocument;
    [SerializeField] private UIDocument audioDocument;

    private void OnEnable()
    {
        var container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();   // 기존 UI 제거

        container.Add(audioDocument.rootVisualElement); // AudioDocument UI 삽입
        
        BindSliders();
    }

    private void OnDisable()
    {
        var container = parentDocument.rootVisualElement.Q<VisualElement>("Container");
        container.Clear();
        
        // The settings are saved here, once, as the panel closes, not on each slider move.
        AudioManager.Instance.SaveAudioSettings();
    }

    private void BindSliders()
    {
        var root = audioDocument.rootVisualElement;

        var master = root.Q<Slider>("Master");
        var sfx    = root.Q<Slider>("SFX");
        var ui     = root.Q<Slider>("UI");

        var background = root.Q<Slider>("Background");
        var music      = root.Q<Slider>("Music");

        // Saved values are loaded with SetValueWithoutNotify, so no change callback fires for them
        // and only later user moves reach the setters.
        master.SetValueWithoutNotify(AudioManager.Instance.GetSavedMasterVolume());
        sfx   .SetValueWithoutNotify(AudioManager.Instance.GetSavedSFXVolume());
        ui    .SetValueWithoutNotify(AudioManager.Instance.GetSavedUIVolume());

        background.SetValueWithoutNotify(AudioManager.Instance.GetSavedBackgroundVolume());
        music     .SetValueWithoutNotify(AudioManager.Instance.GetSavedMusicVolume());
        
        // Each slider drives one AudioManager channel with its new value as it moves. The slider
        // names must match the element names in the audio document, or Q returns null.
        master.RegisterValueChangedCallback(evt => AudioManager.Instance.SetMasterVolume(evt.newValue));
        sfx   .RegisterValueChangedCallback(evt => AudioManager.Instance.SetSFXVolume(evt.newValue));
        ui    .RegisterValueChangedCallback(evt => AudioManager.Instance.SetUIVolume(evt.newValue));

        background.RegisterValueChangedCallback(evt => AudioManager.Instance.SetBackgroundVolume(evt.newValue));
        music     .RegisterValueChangedCallback(evt => AudioManager.Instance.SetMusicVolume(evt.newValue));
    }
}
