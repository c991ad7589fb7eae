/*
 * Settles a rock on the ground: AlignToFloor lifts it 8 units and drops it onto the first Terrain
 * or Obstacles hit, then AlignRock sinks it in 0.025 steps.
 */
using UnityEngine;

public class AlignRocks : MonoBehaviour {

	private Vector3 size;

	void Start ()
	{
		size = transform.GetChild(0).renderer.bounds.size;
		size.x = 0;
		size.z = 0;
	}

	bool IsTouchingFloor( Vector3 pos )
	{
		RaycastHit hit;
		// Returns true only when no Terrain lies within 50 units below pos.
		if (Physics.Raycast(pos, Vector3.down, out hit, 50, ( 1 << LayerMask.NameToLayer("Terrain") )  )) 
		{
				return false;
		}
		return true;
	}

	public void AlignToFloor()
	{
		transform.position += Vector3.up * 8;
		RaycastHit hit;

		int terrainLayer = LayerMask.NameToLayer("Terrain");
		int obstaclesLayer = LayerMask.NameToLayer("Obstacles");
		
		int terrainMask = 1 << terrainLayer;
		int obstaclesMask = 1 << obstaclesLayer;
		int layerMask = terrainMask | obstaclesMask;

		
		if (Physics.Raycast(transform.position , Vector3.down, out hit, 50, layerMask)) 
		{
			transform.position = hit.point;
		}
	}

	void AlignRock ()
	{
		AlignToFloor();

		var lerpY = Vector3.down * 0.025f;

		while (!IsTouchingFloor(transform.position - size * 0.2f))
		{
			transform.position += lerpY;
		}

	}

}
