/*
 * A spinning coin that adds to the track's coin count once when touched and offers receivers for
 * placing itself on the terrain.
 */
using UnityEngine;

public class RestarSumarPuntos : MonoBehaviour {

	Component[] scripts;

	Transform myTransform;
    public bool unaVez = false;
	void Start(){
		myTransform = transform;
	}

	public void AlignCoinToFloor(){
		float offsetY = 1.5f;
		RaycastHit hit;
		int terrainLayer = LayerMask.NameToLayer("Terrain");
		int terrainMask = 1 << terrainLayer;
		float escalaTunel = 0.9f;
		
		// If Terrain is found along the coin's own down axis, starting 0.9 units below it, the
		// coin is left as it is. Otherwise it is cast again from 8 units above and set 1.5 units
		// above the hit along its up axis.
		if (Physics.Raycast (transform.position - (transform.up * escalaTunel), -transform.up, out hit, 50, terrainMask)){
			
		} else if(Physics.Raycast (transform.position + (transform.up * 8), -transform.up, out hit, 50, terrainMask)){
			transform.position = hit.point + (transform.up * offsetY);
		}
	}

	public void AlignCoinToFloorOnly(){
		// Rises by 8 before casting straight down, so a coin slightly under the ground is still
		// found; a miss leaves it raised.
		transform.position += Vector3.up * 8;
		float offsetY = 1.5f;
		RaycastHit hit;
		int terrainLayer = LayerMask.NameToLayer("Terrain");
		int terrainMask = 1 << terrainLayer;
		if (Physics.Raycast (transform.position, Vector3.down, out hit, 50, terrainMask)){
			transform.position = hit.point + (Vector3.up * offsetY);
		}
	}

	public void AlignCoinUp(){
		transform.up = Vector3.up;
	}

	void Update(){
		// Spins at 20 degrees per second about its up axis.
		myTransform.Rotate (Vector3.up * Time.deltaTime * 20);
	}

	void OnTriggerStay(Collider other){
        // Destroy takes effect only after the current frame's updates, so unaVez stops any further
        // trigger callbacks before then from counting the coin twice.
        if (!unaVez) {
            AudioSource.PlayClipAtPoint((Resources.Load("Audio/FX/SonidoMoneda", typeof(AudioClip))) as AudioClip, Vector3.zero);
            SceneManagerRoad.instance.intMonedasPista += 1;
            SceneManagerRoad.instance.ActualizarMonedasEnPantalla();
			Destroy (gameObject);
            unaVez = true;
        }
    }
}
