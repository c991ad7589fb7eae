/*
 * Scene-wide helper that spawns a points effect just in front of the car camera when something is
 * picked, and plays the coin sound.
 */
using UnityEngine;

public class Pickables : MonoBehaviour {
    private static Pickables _instance;
	public Transform points;

	public AudioClip coin;

	public static Pickables instance {
        get { return _instance; }
    }
	
	private float instantiateDistance = 0.5f;

	[HideInInspector]
	public Camera camera;

	void Awake() {
		_instance = this;
	}

    void OnApplicationQuit() {
        _instance = null;
    }

	// Use this for initialization
	void Start () {
		camera = GameObject.Find ("CarCamera").camera;
	}
	
	public void PickPoints(Vector3 pickPosition)
	{
		// The effect appears 0.5 units from the camera along the line toward the pick position. It
		// faces the camera, is tipped 90° on X and is parented to the camera so it moves with the
		// view.
		Vector3 vecDir = (pickPosition - camera.transform.position).normalized;
		Transform points = Instantiate (this.points, camera.transform.position + vecDir * instantiateDistance, Quaternion.identity) as Transform;
		// The clip plays at the world origin, not at the pick position.
		AudioSource.PlayClipAtPoint (coin, Vector3.zero);
		points.LookAt (camera.transform);
		points.rotation *= Quaternion.Euler (90, 0, 0);
		points.parent = camera.transform;
	}
}
