/*
 * Wraps a Vector3 in a class so a position can be null; any Vector3 converts to it implicitly.
 */
using UnityEngine;

//Vector3 que puede ser null
public class Vector3Object {

	private Vector3 valor;

	public Vector3Object (Vector3 valor) {
		this.valor = valor;
	}

	public static implicit operator Vector3Object (Vector3 valor) {
		return new Vector3Object (valor);
	}

	public static Vector3 ToVector3 (Vector3Object objeto) {
		return objeto.valor;
	}
}
