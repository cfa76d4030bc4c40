/*
 * Destroys any object whose collider exits this object's trigger volume.
 */
using UnityEngine;

public class DestroyOnLeave : MonoBehaviour {

	void OnTriggerExit(Collider other)
	{
		Destroy(other.gameObject);
	}
}
