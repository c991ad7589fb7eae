/*
 * Only logs a message at start; the update loop does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PistasJeep : MonoBehaviour {
	IEnumerator Start () {

        Debug.Log("Todo Comentado");
		return null;
	}
  
	void Update() {
	}
}
