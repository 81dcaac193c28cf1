/*
 * Follows the ball downward only: it keeps the starting vertical offset and never moves the camera
 * back up.
 */
using UnityEngine;


public class CameraController : MonoBehaviour
{
    public GameObject player;
    Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {
        offset = transform.localPosition - player.transform.localPosition;
    }

    void LateUpdate()
    {
        // The camera moves only when the target height, which is the ball's y plus the offset plus
        // 1.5, is below its current y. Example: ball at 0 and camera at 4 give offset 4, so the
        // camera waits until the ball falls below -1.5.
        if (player.transform.localPosition.y + offset.y + 1.5f < transform.localPosition.y)
        {
            transform.localPosition = new Vector3(0, player.transform.localPosition.y + offset.y + 1.5f, -10);
        }
    }
}
