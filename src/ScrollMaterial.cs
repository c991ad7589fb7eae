using UnityEngine;

//recorre la textura del material para que las flechas de las paredes se muevan
public class ScrollMaterial : MonoBehaviour {

	public float velocidad = 0.5f;
	private Vector2 desplazamiento;

	void Update () {
		desplazamiento.x += Time.deltaTime * velocidad;
		renderer.material.SetTextureOffset ("_MainTex", desplazamiento);
	}
}
