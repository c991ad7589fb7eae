using UnityEngine;

public class VaultDoors : MonoBehaviour {

	//posicion de la puerta al iniciar la escena
	[HideInInspector]public Vector3 originalPosition;

	void Awake () {
		originalPosition = transform.position;
	}
}
