/*
 * These tests build the default scene and step one frame, then drive the AppEffects and
 * AudioManager singletons through Scene's objects. They check the two eye cameras' shared field of
 * view and the particle toggle. They also check which clip each sound effect type plays and the
 * cross-fade between the two carrier sources.
 */
using UnityEngine;
using Xunit;

public class GameTests : SceneTest
{
    [Fact]
    public void EyeCamerasKeepTheSceneValuesAndMoveTogether()
    {
        Engine.Step(0.02f);
        AppEffects effects = AppEffects.Instance;
        Assert.Equal(60f, effects.FovCommon);
        Assert.Equal(0.01f, effects.FogCommon);

        effects.Fov = 90f;
        Assert.Equal(90f, effects.CamLeft.fieldOfView);
        Assert.Equal(90f, effects.CamRight.fieldOfView);
        effects.CamLeft.fieldOfView = 50f;
        // Fov reads back a value set directly on the left camera.
        Assert.Equal(50f, effects.Fov);

        effects.EnableParticlesToFace = false;
        Assert.False(Scene.Particles.activeSelf);
        effects.EnableParticlesToFace = true;
        Assert.True(Scene.Particles.activeSelf);
    }

    [Fact]
    public void EffectsPlayTheFirstClipOfATypeAndSpeedCrossFadesTheCarriers()
    {
        Engine.Step(0.02f);
        AudioManager.Instance.PlayEffect(SoundEffectType.grass, false);
        Assert.Same(Scene.Clips[0], Scene.Effect.clip);
        Assert.True(Scene.Effect.isPlaying);

        Scene.Effect.Stop();
        AudioManager.Instance.PlayEffect(SoundEffectType.dirt, false);
        // Playing dirt leaves the effect source stopped.
        Assert.False(Scene.Effect.isPlaying);

        Scene.Carriers[0].Play(0);
        AudioManager.Instance.PlayEffect(SoundEffectType.garage, true);
        Assert.Same(Scene.Clips[2], Scene.Carriers[1].clip);
        // Right after the switch the new carrier is still fading in.
        Assert.True(Scene.Carriers[1].volume < 1f);
        // 100 frames of 0.02 s, or 2 s, are enough for the fade to finish: the new carrier reaches
        // full volume and the old one stops at 0.
        for (int i = 0; i < 100; i++)
            Engine.Step(0.02f);
        Assert.True(Scene.Carriers[1].isPlaying);
        Assert.Equal(1f, Scene.Carriers[1].volume);
        Assert.False(Scene.Carriers[0].isPlaying);
        Assert.Equal(0f, Scene.Carriers[0].volume);
    }
}
