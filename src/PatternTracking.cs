/*
 * Works out how far this object starts along the closing segment of the road's original control
 * points and stores that fraction in deltaTime. Alternatively, it takes the value from the caller
 * and asks the object to reset its ticker.
 */
using UnityEngine;

public class PatternTracking : MonoBehaviour {
	public int currentControlID;
	public float deltaTime;

	void Start() {
		InitializePatternTracking ();
	}

	public void InitializePatternTracking()
	{
		currentControlID = 0;
		// With currentControlID at 0, the previous point wraps to the last element of
		// puntosOriginales.
		int previousID = (currentControlID - 1) < 0 ? SceneManagerRoad.instance.puntosOriginales.Length + currentControlID - 1 : currentControlID - 1;
		Vector3 v1 = transform.position - SceneManagerRoad.instance.puntosOriginales[previousID];
		Vector3 v2 = SceneManagerRoad.instance.puntosOriginales[currentControlID] - SceneManagerRoad.instance.puntosOriginales[previousID];

		// Projection of the position onto the segment, 0 at the previous point and 1 at the
		// current one. With previous (0,0,0), current (10,0,0) and position (4,3,0), it gives
		// 40/100 = 0.4.
		deltaTime = Vector3.Dot (v1, v2) / v2.sqrMagnitude;
	}

	public void InitializePatternTracking(float deltaTime)
	{
		currentControlID = 0;
		this.deltaTime = deltaTime;	
		SendMessage ("ResetTicker", SendMessageOptions.RequireReceiver);
	}
}
