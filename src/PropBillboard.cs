using UnityEngine;

public class PropBillboard : MonoBehaviour {

	private Transform cameraTransform;
	// Use this for initialization
	void Start () {
		cameraTransform = GameObject.Find("CarCamera").transform;
	}
	
	// Update is called once per frame
	void Update () {

		Vector3 lookRotation = (cameraTransform.position - transform.position).normalized;
		transform.forward = lookRotation;
		// Only the yaw is kept, so the prop turns toward the camera while staying upright.
		transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
	}
}
