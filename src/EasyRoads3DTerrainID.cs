using UnityEngine;

/// <summary>
/// Holds only terrainid, a public string that Unity serializes and shows in the Inspector.
/// </summary>
public class EasyRoads3DTerrainID : MonoBehaviour {

	/*
	 * The terrain ID
	 */
	
	public string terrainid;
}
