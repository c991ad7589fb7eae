/*
 * Message receivers that let obstacle prefabs switch on their colliders and settle themselves or
 * their children onto the Terrain layer with downward raycasts.
 */
using UnityEngine;

public class PropiedadesIniciales : MonoBehaviour {

	Component[] colliders;

	void Estableciendo () {
		// Enables every collider on this object and its children.
		colliders = GetComponentsInChildren<Collider> ();
		foreach (Collider coll in colliders){
			coll.enabled = true;
		}
	}

	void AlignRampToFloor(){
		Transform Front = transform.Find ("Front");
		Transform Rear = transform.Find ("Rear");

		Transform Left = transform.Find ("Left");
		Transform Right = transform.Find ("Right");

		Vector3 offset = new Vector3(0, -0.1f, 0);

		// Steps the ramp down 0.1 units at a time until IsTouchingFloor is true at all four child
		// markers Front, Rear, Left and Right.
		while (!IsTouchingFloor (Front.position) || !IsTouchingFloor(Rear.position) || !IsTouchingFloor(Left.position) || !IsTouchingFloor(Right.position)) {
			transform.position += offset;
		}
	}

	void AlignTotemToFloor(){
		Transform cono1 = transform.Find ("cono_1");
		Transform cono2 = transform.Find ("cono_2");

		AlignToFloorOnly (cono1);
		AlignToFloorOnly (cono2);
	}

	public void AlignToFloorOnly(Transform trans) {
		// Lifts the child 8 units and casts down up to 50 units onto Terrain. On a hit the child
		// lands exactly on the surface; otherwise that child is destroyed.
		trans.position += Vector3.up * 8;
		RaycastHit hit;
		int terrainLayer = LayerMask.NameToLayer("Terrain");
		int terrainMask = 1 << terrainLayer;

		if (Physics.Raycast (trans.position, Vector3.down, out hit, 50, terrainMask)) {
			trans.position = hit.point;
		} else {
			DestroyImmediate(trans.gameObject);
		}
	}

	public void AlignToFloor(Transform trans) {
		// Starts 50 units up and casts down 50 units over both Terrain and Obstacles, resting 1
		// unit above whatever it hits. A miss leaves the transform raised.
		trans.position += Vector3.up * 50;
		float offsetY = 1;
		RaycastHit hit;
		int terrainLayer = LayerMask.NameToLayer("Terrain");
		int obstaclesLayer = LayerMask.NameToLayer("Obstacles");
		int terrainMask = 1 << terrainLayer;
		int obstaclesMask = 1 << obstaclesLayer;
		int layerMask = terrainMask | obstaclesMask;
		if (Physics.Raycast (trans.position, Vector3.down, out hit, 50, layerMask)) {
			trans.position = hit.point + (Vector3.up * offsetY);
		}
	}

	bool IsTouchingFloor(Vector3 pos) {
		RaycastHit hit;
		// Returns true only when no Terrain collider lies within 50 units below pos.
		if (Physics.Raycast (pos, Vector3.down, out hit, 50, 1 << LayerMask.NameToLayer("Terrain"))) {
			return false;
		} else {
			return true;
		}
	}

}
