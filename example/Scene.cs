/*
 * Builds in code the objects a scene would hold and wires their serialized fields. Build puts the
 * SDK components on one GameObject, the eye cameras and particles on a player, and the sources,
 * clips and audio manager on an audio object. It returns the particles, sources and clips so the
 * caller can reach them. Private fields with no setter are filled by reflection through SetField.
 */
using System;
using System.Reflection;
using Assets.SyranexAPI.Scripts;
using Assets.SyranexAPI.Scripts.UI;
using UnityEngine;

/// <summary>
/// The scene that the editor would hold, built in code: the SDK object, the eye cameras with their
/// particles, and the audio manager with its sources and blank clips. Serialized fields are set as the
/// scene file would set them.
/// </summary>
public class Scene
{
    public GameObject Particles;
    public AudioSource Effect;
    public AudioSource[] Carriers;
    public AudioClip[] Clips;

    public static Scene Build(string apiUrl)
    {
        Scene scene = new Scene();

        GameObject sdk = new GameObject("SyranexAPI");
        SyranexAPI api = sdk.AddComponent<SyranexAPI>();
        // AddComponent has already run Awake, but the URL is first used by the registration that
        // starts in Start, on the first Engine.Step, so setting it here is still in time.
        SetField(api, "apiUrl", apiUrl);
        SetField(api, "appGuid", "5c3f8a52-7d1e-4b6a-9f20-3e8d1c7b4a61");
        sdk.AddComponent<SyranexAPIBilling>();
        SyranexAPIEvents events = sdk.AddComponent<SyranexAPIEvents>();
        events.MaxEventBatchSize = 10;
        events.EventBatchSendRate = 10f;
        sdk.AddComponent<FNUIUserPanel>();

        RenderSettings.fogDensity = 0.01f;
        GameObject player = new GameObject("Player");
        scene.Particles = new GameObject("ParticlesToFace");
        AppEffects effects = player.AddComponent<AppEffects>();
        SetField(effects, "camLeft", new GameObject("CamLeft").AddComponent<Camera>());
        SetField(effects, "camRight", new GameObject("CamRight").AddComponent<Camera>());
        SetField(effects, "particlesToFace", scene.Particles);

        GameObject audio = new GameObject("Audio");
        scene.Effect = audio.AddComponent<AudioSource>();
        // Both carrier sources sit on the same GameObject as the effect source, and the manager
        // gets them as one array in this order.
        scene.Carriers = new[] { audio.AddComponent<AudioSource>(), audio.AddComponent<AudioSource>() };
        scene.Clips = new[] { new AudioClip(), new AudioClip(), new AudioClip() };
        AudioManager manager = audio.AddComponent<AudioManager>();
        SetField(manager, "Effects", new[]
        {
            Sound(SoundEffectType.grass, scene.Clips[0]),
            Sound(SoundEffectType.grass, scene.Clips[1]),
            Sound(SoundEffectType.garage, scene.Clips[2])
        });
        SetField(manager, "effect", scene.Effect);
        SetField(manager, "carrier", scene.Carriers);
        return scene;
    }

    private static SoundEffect Sound(SoundEffectType type, AudioClip clip)
    {
        SoundEffect effect = new SoundEffect();
        SetField(effect, "type", type);
        SetField(effect, "clip", clip);
        return effect;
    }

    /// <summary>
    /// If the target type declares no field by that name, GetField returns null, so a misspelled
    /// name fails with NullReferenceException at SetValue.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
