using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour {
    public float speed = 5;
    public float runFactor = 1.5f;
    private Vector3 invalidVector = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    private Vector3 groundBL;
    private Vector3 groundBR;
    public float jumpValue;
    public Camera mainCamera;

    public float edgePushFactor = 2.0f;
    public float maxEdgePush = 5.0f;
    private bool onGround;

    public float goalAnimationFactor = 1.0f;

    public Transform respawn;

    // Buttons for mobile input
    private GameObject[] buttons;

    // goal states
    private bool reachedGoal = false;
    /// <summary>
    /// Time.time after which Update loads the next scene.
    /// </summary>
    private float goalAnimationEnd = 0;

    /// <summary>
    /// Counts touching non-goal colliders; onGround is cleared only when it returns to zero.
    /// </summary>
    private int collisionCount = 0;

    
    // Use this for initialization
    void Start () {
        groundBL = invalidVector;
        groundBR = invalidVector;
        buttons = GameObject.FindGameObjectsWithTag("Buttons");
    }

    // goal entry/death detector
    void OnTriggerEnter(Collider other)
    {
        // Once the goal is reached, later triggers, including kill zones, are ignored.
        if (!reachedGoal)
        {
            if (other.gameObject.tag == "Goal")
            {
                // register goal
                PlayerPrefs.SetInt(Application.loadedLevelName, 1);
                PlayerPrefs.Save();

                // override stuff to do the animation
                reachedGoal = true;
                // Disabling the collider stops further trigger and collision events during the
                // shrink animation.
                collider.enabled = false;

                rigidbody.isKinematic = false;
                rigidbody.useGravity = false;
                rigidbody.angularDrag = 1.0f;
                goalAnimationEnd = Time.time + 2.0f;
            }
            else if (other.gameObject.tag == "Kill")
            {
                // respawn at the respawn point
                transform.position = respawn.position;
                // I decided it would be best to rotate you upsidedown
                // when you die, because stuff might be on the floor.
                transform.rotation = Quaternion.Euler(0, 0, 180);
                // Clearing motion keeps falling speed from carrying over after respawn.
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        // Goal contacts are skipped here and in OnCollisionExit so the count stays balanced.
        if (other.gameObject.tag != "Goal")
        {
            collisionCount++;
        }
    }

    void OnCollisionExit(Collision other)
    {
        if (other.gameObject.tag != "Goal")
        {
            collisionCount--;
            if (collisionCount == 0)
            {
                onGround = false;
            }
        }
    }

    void OnCollisionStay(Collision collision)
    {
        // Recomputed for every touching collider each step, so only the last one processed in a
        // step decides the values.
        groundBL = invalidVector;
        groundBR = invalidVector;
        onGround = false;
        foreach (ContactPoint contact in collision.contacts)
        {
            // rotation.z is a quaternion component in -1..1, not degrees, so this offset stays
            // small.
            float angleOffset = Mathf.Sin((transform.rotation.z % 90) / 180.0f * Mathf.PI);
            if (contact.point.y <= (transform.position.y - angleOffset))
            {
                onGround = true;
                float deltaX = contact.point.x - transform.position.x;
                // A contact directly below the centre (deltaX 0) sets both edges, counting as
                // fully supported.
                if (deltaX >= 0)
                {
                    groundBR = contact.point;
                }

                if (deltaX <= 0)
                {
                    groundBL = contact.point;
                }
            }
        }
    }

    // Update is called once per frame
    // primarily using this for updating the
    // animation after winning.
    void Update() {
        if (reachedGoal)
        {
            float currScale = transform.localScale.x;
            // Shrinks toward zero by a fraction of the current scale each frame, so the size
            // approaches but does not reach zero.
            currScale = Mathf.Lerp(currScale, 0, Time.deltaTime * goalAnimationFactor);
            transform.localScale = new Vector3(currScale, currScale, currScale);

            if (Time.time > goalAnimationEnd)
            {
                // find the next level and open it if it exists.
                int level = int.Parse(Application.loadedLevelName.Substring(1)) + 1;
                if (Application.CanStreamedLevelBeLoaded("L"+ level))
                {
                    Application.LoadLevel("L" + level);
                } 
                else
                {
                    // After the last level, returns to the menu.
                    Application.LoadLevel("MainMenu");
                }
            }
        }
    }
	
	void FixedUpdate () {
        float horizontal = 0;
        // vertical = jump, basically.
        float vertical = 0;
        if (Input.touchCount > 0)
        {

            for (int index = 0; index < Input.touchCount; index++)
            {
                Touch touch = Input.GetTouch(index); //gets touch at ith index

                foreach (GameObject button in buttons)
                {
                    // Each button's parent canvas raycaster is queried, so overlapping touches can
                    // add several presses.
                    PointerEventData ped = new PointerEventData(EventSystem.current);
                    ped.position = touch.position;
                    
                    GraphicRaycaster gr = button.transform.parent.GetComponent<GraphicRaycaster>();
                    List<RaycastResult> results = new List<RaycastResult>();
                    gr.Raycast(ped, results);
                    foreach (RaycastResult result in results)
                    {
                        string key = result.gameObject.name;
                        if (key == "Left")
                        {
                            horizontal--;
                        }
                        if (key == "Right")
                        {
                            horizontal++;
                        }
                        if (key == "Jump")
                        {
                            vertical++;
                        }
                        if (key == "ReTry")
                        {
                            // Reloading the current scene restarts the level.
                            Application.LoadLevel(Application.loadedLevelName);
                        }
                    }
                }

            }


            // More than one button can be pressed so long as
            // what is pressed is horiz/horiz or vert/vert
            // but at some point multiple calls will exceed 1 and begin
            // messing up, so the values are clamped
            horizontal = Mathf.Clamp(horizontal, -1, 1);
            vertical = Mathf.Clamp(vertical, -1, 1);
        }
        else
        {
            // All Input.Axis values will never exceed
            // range (-1,1) so no clamping here
            horizontal = Input.GetAxis("Horizontal");
            vertical = Input.GetAxis("Vertical");
        }

        bool run = Input.GetButton("Run");
        // Any positive vertical input, keyboard up included, counts as a jump.
        bool jump = (Input.GetButton("Jump") || vertical > 0);
        

        if (run)
        {
            // Applied after clamping, so running gives up to runFactor times speed.
            horizontal = horizontal * runFactor;
        }

        // We're only going to set velocity instead of using addforce for input movement
        // addforces need constant input to function.
        Vector3 velo = rigidbody.velocity;
        // Horizontal control and edge push apply only while grounded; in the air x velocity is
        // kept.
        if (onGround)
        {
            velo.x = speed * horizontal;

            if (jump)
            {
                // prevent double jumping
                onGround = false;
                velo.y += jumpValue;
            }

            // try to determine if we're fully or partially on the ground
            if (groundBR.Equals(invalidVector) ^ groundBL.Equals(invalidVector))
            {
                Vector3 groundPoint;
                if (groundBR.Equals(invalidVector))
                {
                    groundPoint = groundBL;
                }
                else
                {
                    groundPoint = groundBR;
                }
                float distFromCenter = transform.position.x - groundPoint.x;
                // Distance as a fraction of half width, e.g. 0.25 off on a 1-wide cube gives 0.5.
                float lossyDistFromCenter = (distFromCenter / transform.lossyScale.x) * 2;

                // try to push the player in the right direction if they are
                // at the edge of a surface
                float push = lossyDistFromCenter * edgePushFactor;
                push = Mathf.Clamp(push, -maxEdgePush, maxEdgePush);
                velo.x += push;
            }
        }

        rigidbody.velocity = velo;


        // adjust camera by x unit
        Vector3 newCamPos = transform.position;
        // Camera follows x and y but keeps its own depth.
        newCamPos.z = mainCamera.transform.position.z;
        mainCamera.transform.position = newCamPos;
    }
}
