/*
 * Keeps a screen-space compass on the screen edge that matches the camera's diagonal yaw. Camera
 * rotation events animate it: it slides along one axis to the new edge, turns, then slides to that
 * edge's midpoint. Camera set events snap it there directly. Yaws within two degrees of 45, 135,
 * 225 and 315 map to left, bottom, right and top; any other yaw leaves it where it is.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class CompassUI : MonoBehaviour
{
    /// <summary>
    /// Duration of each of the two slide legs.
    /// </summary>
    [SerializeField]
    private float moveDuration;

    /// <summary>
    /// Inset from the screen edge at which the compass rests.
    /// </summary>
    [SerializeField]
    private float borderOffset;

    private float currentCompassAngle = 0;

    private float currentCameraAngle = 0;

    private enum CompassPositions
    {
        top,
        right,
        left,
        bottom
    }

    private void Awake()
    {
        InputController.OnCameraRotate += RotateCompass;

        InputController.OnCameraSet += SetOnAngle;

        // Places the compass for the current yaw on start, using the animated path.
        RotateCompass(Camera.main.transform.eulerAngles.y);
    }

    private void SetOnAngle()
    {
        float value = Camera.main.transform.eulerAngles.y;

        // Snap example: a yaw of 135 puts the compass unrotated at the bottom centre, at
        // (Screen.width / 2, 1 + borderOffset).
        if (CheckFloatRange(value, 133, 137))
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
            transform.position = new Vector3(Screen.width / 2f, 1 + borderOffset);
            return;
        }

        if (CheckFloatRange(value, 43, 47))
        {
            transform.eulerAngles = new Vector3(0, 0, 90);
            transform.position = new Vector3(1 + borderOffset, Screen.height / 2f);
            return;
        }

        if (CheckFloatRange(value, 223, 227))
        {
            transform.eulerAngles = new Vector3(0, 0, -90);
            transform.position = new Vector3(Screen.width - borderOffset, Screen.height / 2f);
            return;
        }

        if (CheckFloatRange(value, 313, 317))
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
            transform.position = new Vector3(Screen.width / 2f, Screen.height - borderOffset);
            return;
        }
    }

    private void Update()
    {
        // The compass is hidden while in the final zone; otherwise it is reactivated if inactive.
        if (R.game.IsFinalZone && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        else if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    private void RotateCompass(float cameraAngle)
    {
        if (CheckFloatRange(cameraAngle, 133, 137))
        {
            ChangeCompassPos(CompassPositions.bottom);
            return;
        }

        if (CheckFloatRange(cameraAngle, 223, 227))
        {
            ChangeCompassPos(CompassPositions.right);
            return;
        }

        if (CheckFloatRange(cameraAngle, 313, 317))
        {
            ChangeCompassPos(CompassPositions.top);
            return;
        }

        if (CheckFloatRange(cameraAngle, 43, 47))
        {
            ChangeCompassPos(CompassPositions.left);
            return;
        }
    }

    private void ChangeCompassPos(CompassPositions pos)
    {
        switch (pos)
        {
            case CompassPositions.bottom:
                // firstPos carries only the edge coordinate and secondPos only the centring one,
                // with x == 0 marking a Y move; for example, right sets X to Screen.width -
                // borderOffset, turns -90, then moves Y to half the height.
                StartCoroutine(MoveCompass(new Vector2(0, 1 + borderOffset),
                                            new Vector2(Screen.width / 2f, 0),
                                                0));
                break;
            case CompassPositions.right:
                StartCoroutine(MoveCompass(new Vector2(Screen.width - borderOffset, 0),
                                            new Vector2(0, Screen.height / 2f),
                                                -90));
                break;
            case CompassPositions.top:
                StartCoroutine(MoveCompass(new Vector2(0, Screen.height - borderOffset),
                                           new Vector2(Screen.width / 2f, 0),
                                              0));
                break;
            case CompassPositions.left:
                StartCoroutine(MoveCompass(new Vector2(1 + borderOffset, 0),
                                           new Vector2(0, Screen.height / 2f),
                                              90));
                break;
        }
    }

    private IEnumerator MoveCompass(Vector2 firstPos, Vector2 secondPos, float angle)
    {
        // SetUpdate(true) runs these tweens on unscaled time, so the compass still moves while
        // time is scaled down; the wait between legs is WaitForSecondsUnscaled of the same
        // duration.
        if (firstPos.x == 0)
            transform.DOMoveY(firstPos.y, moveDuration).SetUpdate(true);
        else
            transform.DOMoveX(firstPos.x, moveDuration).SetUpdate(true);

        yield return new WaitForSecondsUnscaled(moveDuration);

        // The rotation snaps instantly between the two legs.
        transform.eulerAngles = new Vector3(0, 0, angle);

        if (secondPos.x == 0)
            transform.DOMoveY(secondPos.y, moveDuration).SetUpdate(true);
        else
            transform.DOMoveX(secondPos.x, moveDuration).SetUpdate(true);
    }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    private bool CheckFloatRange(float value, float min, float max)
    {
        return min <= value && max >= value;
    }

    private void OnDestroy()
    {
        // The static camera events are unsubscribed so they no longer call into a destroyed
        // instance.
        InputController.OnCameraRotate -= RotateCompass;

        InputController.OnCameraSet -= SetOnAngle;
    }
}
