/*
 * Spins the object 67 degrees about its z axis on every frame.
 */
using UnityEngine;

public class rotate : MonoBehaviour {


    void Update()
    {
        transform.Rotate(0, 0, 67);
    }
}
