using UnityEngine;

public class Checkpoint : MonoBehaviour {

	//indice del checkpoint, lo manda CreatePoints.AddCheckpoint
	public int index;

	void SetParameters (int index) {
		this.index = index;
	}
}
