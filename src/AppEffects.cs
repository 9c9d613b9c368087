/*
 * Keeps the left and right cameras and a particle object, exposes itself through a static Instance
 * set in Start, and records the starting field of view and fog density as common values.
 */
using UnityEngine;

public class AppEffects : MonoBehaviour {
	static public AppEffects Instance;

	[SerializeField]
	private Camera camLeft;
	[SerializeField]
	private Camera camRight;
	public float FogCommon=0.002f;
	public float FovCommon=70f;
	public float Fov{
		// Setting assigns both cameras at once; reading uses only the left camera.
		set{camRight.fieldOfView = camLeft.fieldOfView = value; }
		get{return camLeft.fieldOfView;}
	}
	public Camera CamLeft{
		get {return camLeft;}
	}
	public Camera CamRight{
		get{return camRight;}
	}
	[SerializeField]
	private GameObject particlesToFace;
	public bool EnableParticlesToFace{
		set{particlesToFace.SetActive(value);}
	}
	void Start(){
		Instance = this;
		FovCommon = Fov;
		FogCommon = RenderSettings.fogDensity;
	}

	void Update(){

	}
}
