using UnityEngine;
using UnityEngine.UI;

public class scrcard : MonoBehaviour
{
    public Text frontText;
    public Text BackText;
    public Image Frontimg;
    public Image Backimg;
    public GameObject Xeffect;
    public GameObject Oeffect;
    // Update is called once per frame
    void Update()
    {
        // filpOn selects the 180-degree turned pose; otherwise the card returns to identity
        // rotation.
        if (filpOn)
        {
            nowtar = Quaternion.Euler(180, 0, 180);
        }
        else
        {
            nowtar = Quaternion.Euler(0, 0, 0);
        }

        if (target != null)
        {
            // Get where the card should be, in the same Y as it is now, so you don't get card flipping
            Vector3 attractTarget;
            // Locked axes keep the card's current coordinate.
            attractTarget = VectorWithAxisMask(transform.position, target.transform.position);
            // With snapEnable, within snapDistance the card jumps onto the target, so the Lerp
            // does not creep toward it forever.
            if (snapEnable && Vector3.SqrMagnitude(attractTarget - transform.position) < snapDistance * snapDistance)
            { transform.position = VectorWithAxisMask(transform.position, target.transform.position); }
            else
            {
                transform.position = Vector3.Lerp(transform.position, attractTarget, Time.deltaTime * followSpeed);
            }
        }


        // Rotation
        if (!setPrevPos)
        {
            prevPos = transform.position;
            setPrevPos = true;
        }

        velocity = transform.position - prevPos;

        // At most 8 degrees per frame, so a full 180-degree flip takes about 23 frames, however
        // long each frame is.
        transform.localRotation = Quaternion.RotateTowards(transform.localRotation, nowtar, 8f);

        //Set previous position as current position so that it can be referenced in the next frame
        prevPos = transform.position;
    }
    /// <summary>
    /// Toggles the flip; Update handles the turning.
    /// </summary>
    public void flipcard()
    {
        if (filpOn)
        {
            filpOn = false;
            return;
        }
        filpOn = true;
    }
    Vector3 VectorWithAxisMask(Vector3 defaultVector, Vector3 target)
    {

        Vector3 result = defaultVector;

        if (posLockX == false)
        {
            result.x = target.x;
        }
        if (posLockY == false)
        {
            result.y = target.y;
        }
        if (posLockZ == false)
        {
            result.z = target.z;
        }

        return result;
    }

    public GameObject target;
    public bool posLockX;
    public bool posLockY;
    public bool posLockZ;
    public float followSpeed = 8f;
    public bool snapEnable = true;
    public float snapDistance = 0.1f;
    public Vector3 faceUpDirection = new Vector3(180f, 0f, -181f);
    public float rotationSpeed = 10f;
    public float rotationVelocityDamping = 0.3f;
    public float rotationResetCutoff = 0.1f;
    public float rotationResetSpeed = 20f;
    bool setPrevPos;
    Vector3 prevPos;
    Vector3 velocity;
    Quaternion nowtar;
    public bool filpOn;
}
