/*
 * Plays clips in two ways: one-shot effects on a single source, found by type or given directly,
 * and speed clips that cross-fade between two carrier sources. car_sound_num marks the audible
 * carrier, and each fade swaps it.
 */
using UnityEngine;
using System.Collections;

public enum SoundEffectType{none,touch_stop,grass,dirt,garage};
[System.Serializable]
public class SoundEffect{
	[SerializeField]
	private SoundEffectType type;
	public SoundEffectType Type{
		get {return type;}
	}
	[SerializeField]
	private AudioClip clip;
	public AudioClip Clip{
		get{return clip;}
	}
}
public class AudioManager : MonoBehaviour {
	static public AudioManager Instance{
		get;
		private set;
	}

	[SerializeField]
	private SoundEffect[] Effects;

	[Space(20)]
	[SerializeField]
	private AudioSource effect;

	[SerializeField]
	private AudioSource[] carrier; //трек на котором играет звук
	int car_sound_num;
	void Start(){
		Instance = this;
	}

	public void PlayEffect(SoundEffectType type,bool isSpeed){
		// The first matching entry wins; with no match nothing plays.
		foreach (SoundEffect s in Effects) {
			if(s.Type == type){
				PlayEffect(s.Clip,isSpeed);
				break;
			}
		}
	}
	IEnumerator SwichSpeed(AudioClip clip){
		// Always selects the carrier that is not currently audible, index 0 or 1.
		int car_sound_new = car_sound_num == 0 ? 1 : 0;
		carrier[car_sound_new].clip = clip;
		carrier [car_sound_new].volume = 0f;
		carrier[car_sound_new].Play(0);

		// Each step is 0.033, so reaching 1 takes 31 steps; at 0.02 s per step that is about 0.62
		// s.
		while(carrier[car_sound_new].volume < 1f){
			carrier[car_sound_new].volume+=0.033f;
			carrier[car_sound_num].volume-=0.033f;
			yield return new WaitForSeconds(Time.fixedDeltaTime);
		}
		// Clamps the overshoot, since 31 × 0.033 is 1.023.
		carrier[car_sound_new].volume = 1f;
		carrier[car_sound_num].volume = 0f;
		carrier[car_sound_num].Stop();
		car_sound_num = car_sound_new;
	}
	public void PlayEffect(AudioClip clip,bool isSpeed){
		if (isSpeed) {
			StartCoroutine(SwichSpeed(clip));
		} else {


			effect.clip = clip;
			effect.Play (0);
		}
	}
	public void PlaySpeedEffect(){
	}
}
