using UnityEngine;

public class IdPista : MonoBehaviour {

	/// <summary>
	/// Public so each track object carries its own track number.
	/// </summary>
	public int numPistaSel;

	// Use this for initialization
	void Awake () {
		
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
