/*
 * Spawns copies of the flyingCube prefab from this object at fixed intervals, each on a random x
 * within the spawner's width, sent along direction at speed with random spin.
 */
using UnityEngine;

public class MainMenu_CubeSpawner : MonoBehaviour {
    public Transform flyingCube;
    public Vector3 direction = new Vector3(1, 1, 0);
    public float speed = 1f;
    public float creationWait = 1.0f;
    public float nextCreateTime;
	
	void FixedUpdate() {
        float currTime = Time.time;
        if (currTime >= nextCreateTime)
        {
            Vector3 spawnPos = transform.position;
            // Picks x within this object's width, taken from its x scale; for example, centre x 0
            // and scale 4 give a range of -2 to 2.
            spawnPos.x = Random.Range(spawnPos.x - transform.localScale.x/2.0f, spawnPos.x + transform.localScale.x / 2.0f);
            Transform flyingCube_inst = Instantiate(flyingCube, spawnPos, Quaternion.identity) as Transform;
            flyingCube_inst.rigidbody.velocity = direction * speed;
            flyingCube_inst.rigidbody.angularVelocity = Random.insideUnitSphere;
            flyingCube_inst.rigidbody.drag = 0;
            flyingCube_inst.rigidbody.angularDrag = 0;
            // Schedules the next spawn creationWait seconds from now.
            nextCreateTime = currTime + creationWait;
        }
	}
}
