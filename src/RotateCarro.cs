/*
 * Spins the object about its vertical axis at ten degrees per second.
 */
using UnityEngine;

public class RotateCarro : MonoBehaviour {

	void Update () {
		transform.Rotate(Vector3.down * Time.deltaTime * 10);
	}
}
