/*
 * Drives a follow camera in LateUpdate. It trails a target transform through a smoothed follow
 * point and clamps its height between the player's ground plane plus groundOffset and a ceiling
 * from the level builder. Its rotation blends per axis between a look-at dummy and wantedRotation.
 * In world mode it instead copies a worldTarget's pose. Public setters change height, distance,
 * side offset and aim offset, which later frames ease in through tweenTime and TweenDistance.
 * Start creates the dummy and caches the motor, level builder and the defaults that the Reset
 * methods restore; SwitchCamera hands control to a tween until its OnEnd calls
 * StopCameraSwitching.
 */
using UnityEngine;
using AddComponentMenu = UnityEngine.AddComponentMenu;

#region Attributes
[AddComponentMenu("Camera-Control/Camera Controller")]
#endregion
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Start from the GameState singleton; LateUpdate reads its groundPlane for the
    /// floor and StopFollowing reads its speed.
    /// </summary>
    public CharacterMotor playerMotor;
    /// <summary>
    /// When true and no switch is in progress, LateUpdate copies worldTarget's position and
    /// rotation instead of following.
    /// </summary>
    public bool worldCam;
    public Transform worldTarget;
    /// <summary>
    /// When false, targetRotation stops updating and the last per-frame velocity keeps moving the
    /// follow point, shrinking by a quarter each frame.
    /// </summary>
    public bool followTarget;
    public Transform target;

    /// <summary>
    /// Local Euler angles the camera relaxes toward on axes whose lookAtTargetWeight is below 1;
    /// ResetRotation applies them directly.
    /// </summary>
    public Vector3 wantedRotation = new Vector3(30, 0, 0);
    public Vector3 aimTargetOffset = new Vector3(0, -2, 0);
    /// <summary>
    /// Per-axis blend in 0..1: 1 makes that axis copy the dummy's look-at rotation, and 0 lets it
    /// relax toward wantedRotation, so the default (0,1,1) leaves pitch on wantedRotation.
    /// </summary>
    public Vector3 lookAtTargetWeight = new Vector3(0, 1, 1);
    /// <summary>
    /// Smoothed follow point the camera is placed behind; its inspector value is also saved as
    /// defaultTargetPos, the offset ResetCamera adds to a spawn position.
    /// </summary>
    public Vector3 lastTargetPos = new Vector3(0f, 2.25f, 1);


    public float distance = 10;
    public float height = 5.0f;
    /// <summary>
    /// Rate of the height blend: tweenTime grows by deltaTime times this each frame.
    /// </summary>
    public float damping = 2.0f;
    public float rotationDamping = 3;
    public Vector3 angleOffset = Vector3.zero;
    /// <summary>
    /// Multiplier applied to angleOffset every frame: 1 keeps it, and 0.9 removes a tenth per
    /// frame.
    /// </summary>
    public float angleOffsetDecay = 1;
    public float groundOffset = 1.0f;
    public bool clampAtCeilingHeight = true;
    /// <summary>
    /// Sideways shift along the camera's right vector, applied at full size on the next frame.
    /// </summary>
    public float offset = 0;
    public float sideLaneOffset = 0;

    private Vector3 defaultTargetPos;
    private float defaultHeight;
    private float defaultDistance;
    private float defaultOffset;
    private bool defaultLookAtTarget;
    private Vector3 defaultLookAtTargetWeight;
    /// <summary>
    /// Height blend progress: 0 restarts the blend, and any value of 1 or more makes the height
    /// snap to its wanted value.
    /// </summary>
    private float tweenTime;
    private float distanceTweenDuration;
    private float wantedDistance;
    private Vector3 targetRotation;
    private Vector3 velocity;
    private TweenManager tweenManager;
    private bool switchingCameras;
    private Transform previousTarget;
    private Vector3 targetPos;
    private bool keepAimStill;
    /// <summary>
    /// Hides Component.transform with a reference cached in Start.
    /// </summary>
    protected new Transform transform;
    /// <summary>
    /// Helper that shares the camera's parent and local position; only its LookAt rotation is used,
    /// as the angles that would aim at the target.
    /// </summary>
    private Transform dummy;
    private Vector3 rotDiff;
    private LevelBuilder levelBuilder;
    private bool tweenDistance;

    void Start()
    {
        transform = gameObject.transform;
        dummy = new GameObject("cameraLookAtDummy").transform;

        if (transform.parent != null)
        {
            dummy.SetParent(transform.parent, false);
        }

        dummy.localPosition = transform.localPosition;
        dummy.localRotation = transform.localRotation;

        // Replaces any motor assigned in the inspector.
        playerMotor = Singlet<GameState>.Instance.playerMotor;

        if (target == null && playerMotor != null)
        {
            target = playerMotor.transform.Find("cameraTarget");
        }

        tweenManager = GetComponent<TweenManager>();

        levelBuilder = Singlet<LevelBuilder>.Instance;

        defaultTargetPos = lastTargetPos;
        defaultHeight = height;
        defaultDistance = distance;
        defaultOffset = offset;
        defaultLookAtTargetWeight = lookAtTargetWeight;

        targetRotation = Vector3.forward;

        // Registers OnPlayerDead to receive the notification of that name.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
    }


    /// <summary>
    /// Cached vectors that LateUpdate compares against and assigns.
    /// </summary>
    private Vector3 one = Vector3.one;
    private Vector3 zero = Vector3.zero;

    void LateUpdate()
    {
        if (tweenDistance)
        {
            TweenDistance();
        }

        // Follow logic runs in follow mode, and also during a switch so that the smoothed state
        // keeps tracking the target.
        if ((switchingCameras || worldCam == false) && target != null)
        {
            targetPos = target.position;

            if (followTarget)
            {
                // velocity is the whole displacement since the last frame, so adding it below puts
                // lastTargetPos on the target: last (0,0,9) and target (0,0,10) give velocity
                // (0,0,1), and last becomes (0,0,10).
                velocity = targetPos - lastTargetPos;
                targetRotation = target.eulerAngles;
            }
            else
            {
                // Coasting: a velocity of 1 becomes 0.75, then 0.5625, so the camera drifts to a
                // stop.
                velocity *= 0.75f;
            }

            lastTargetPos += velocity;
            targetPos += aimTargetOffset;

            float wantedHeight = lastTargetPos.y + height;
            float floor = playerMotor.groundPlane + groundOffset;
            // Example: groundPlane 0, groundOffset 1 and ceilingHeight 20 bound the height to
            // 1..21, so lastTargetPos.y 2 with height 5 gives an unchanged 7.
            float ceiling = floor + levelBuilder.ceilingHeight;


            if (floor > wantedHeight)
            {
                wantedHeight = floor;
            }

            if (clampAtCeilingHeight && (wantedHeight > ceiling))
            {
                wantedHeight = ceiling;
            }

            float currentHeight = transform.position.y;


            if (tweenTime >= 1f)
            {
                tweenTime = 1;
                currentHeight = wantedHeight;
            }
            else
            {
                // tweenTime is both the clock and the Lerp factor from the current height, so each
                // frame closes a growing share of the gap; with damping 2 at 60 fps it reaches 1
                // after about 30 frames.
                tweenTime += Time.deltaTime * damping;
                currentHeight = Mathf.Lerp(currentHeight, wantedHeight, tweenTime);
            }

            float currentRotAngle = transform.eulerAngles.y;
            float wantedRotAngle = targetRotation.y;
            // Each frame covers rotationDamping times deltaTime of the yaw gap, about 5% for 3 at
            // 60 fps, and LerpAngle takes the short way around.
            currentRotAngle = Mathf.LerpAngle(currentRotAngle, wantedRotAngle, rotationDamping * Time.deltaTime);

            Quaternion currentRot = Quaternion.Euler(0, currentRotAngle, 0);

            // The camera sits distance units behind lastTargetPos along the smoothed yaw, shifted
            // by offset along its own right axis; its height comes from currentHeight rather than
            // newPos.y.
            Vector3 newPos = lastTargetPos - (currentRot * Vector3.forward * distance) + (transform.right * offset);

            // While switching, nothing is written to the transform this frame.
            if (switchingCameras == true)
            {
                if (tweenManager == null)
                {
                    return;
                }
            }
            else
            {
                // keepAimStill freezes the camera completely; StopFollowing(true) sets it and
                // SpawnCam clears it.
                if (keepAimStill)
                {
                    return;
                }

                transform.position = new Vector3(newPos.x, currentHeight, newPos.z);
                // Copying the local position makes the dummy's LookAt rotation the rotation the
                // camera itself would need.
                dummy.localPosition = transform.localPosition;

                dummy.LookAt(targetPos + angleOffset);

                angleOffset *= angleOffsetDecay;

                if (lookAtTargetWeight != one)
                {
                    // ShortestAngle maps the current angles into -180..180 so the gap is short: a
                    // current 350 becomes -10, which gives a gap of 40 to a wanted 30 rather than
                    // -320; each axis then moves (1 - weight) times rotationDamping times
                    // deltaTime of that gap.
                    rotDiff = Vector3.Scale(wantedRotation - ShortestAngle(transform.localEulerAngles), (one - lookAtTargetWeight)) * rotationDamping * Time.deltaTime;
                }
                else
                {
                    rotDiff = zero;
                }

                // Weighted axes move by weight times the gap to the dummy's angles, so a weight of
                // 1 copies them outright.
                transform.localEulerAngles += rotDiff + (Vector3.Scale(dummy.localEulerAngles - transform.localEulerAngles, lookAtTargetWeight));
            }
        }
        else if (worldCam == true && worldTarget != null)
        {
            // World mode snaps to the target with no smoothing.
            transform.position = worldTarget.position;
            transform.rotation = worldTarget.rotation;
        }
    }

    public void SetHeight(float h)
    {
        height = h;
        // Restarting tweenTime blends from the current height to the new one.
        tweenTime = 0f;
    }

    public void ResetHeight()
    {
        height = defaultHeight;
        tweenTime = 0f;
    }

    public void SetDistance(float d, float tweenDuration = 1f)
    {
        wantedDistance = d;
        distanceTweenDuration = tweenDuration;
        // TweenDistance then runs at the start of every LateUpdate until it clears the flag.
        tweenDistance = true;
    }

    public void ResetDistance(float tweenDuration = 1f)
    {
        wantedDistance = defaultDistance;
        distanceTweenDuration = tweenDuration;
        tweenDistance = true;
    }

    private void TweenDistance()
    {
        // A zero duration snaps the distance, clears angleOffset and ends the tween.
        if (distanceTweenDuration == 0)
        {
            distance = wantedDistance;
            angleOffset = Vector3.zero;
            tweenDistance = false;
        }

        float currentPosition = 0;


        float endTime = Singlet<GameState>.Instance.GetGameElapsedTime() + distanceTweenDuration;

        if (Singlet<GameState>.Instance.GetGameElapsedTime() < endTime)
        {
            // Each call moves distance by deltaTime/duration of the remaining gap, so a duration
            // of 1 at 60 fps closes about a sixtieth of it per frame.
            currentPosition += Time.deltaTime / distanceTweenDuration;
            distance = Mathf.Lerp(distance, wantedDistance, currentPosition);
        }
        else
        {
            angleOffset = Vector3.zero;
            tweenDistance = false;
        }
    }

    public void TweenLookAtTarget(float offsetDecay = 1)
    {
        angleOffsetDecay = offsetDecay;
        // angleOffset is chosen so that the aim point, target plus aimTargetOffset plus
        // angleOffset, starts straight ahead along the current forward at the same range; decaying
        // it each frame then swings the aim onto the target without a jump.
        Vector3 originalOffset = target.position + aimTargetOffset - transform.localPosition;
        Vector3 forward = transform.forward * originalOffset.magnitude;
        angleOffset = forward - originalOffset;
        // All axes follow the dummy, so the swing reaches pitch too.
        lookAtTargetWeight = one;
    }

    public void SetOffset(float o, float tweenDuration = 1f)
    {
        offset = o;
        // tweenDuration is written into the height blend progress, so the default 1 snaps the
        // height to its wanted value next frame and 0 restarts the blend.
        tweenTime = tweenDuration;
    }

    public void ResetOffset(float tweenDuration = 1f)
    {
        offset = defaultOffset;
        tweenTime = tweenDuration;
    }

    public void SetTargetOffset(Vector3 theOffset, bool smoothTween = true)
    {
        aimTargetOffset = theOffset;

        if (smoothTween)
        {
            // Decay 0.9 removes a tenth of the swing per frame.
            TweenLookAtTarget(0.9f);
        }
        else
        {
            lookAtTargetWeight = one;
        }
    }

    public void ResetLookAtTargetWeight()
    {
        lookAtTargetWeight = defaultLookAtTargetWeight;
    }

    public void ResetCamera(Vector3 newTargetPosition = default(Vector3), bool hardResetPosition = false)
    {
        // The zero durations snap the distance and leave tweenTime at 0, so the height blends from
        // wherever the camera is.
        ResetDistance(0f);
        ResetHeight();
        ResetOffset(0f);
        ResetRotation();
        followTarget = true;
        lookAtTargetWeight = new Vector3(0, 1, 1);
        // Adding the saved default offset starts the follow point at the same relative spot around
        // the new position.
        lastTargetPos = newTargetPosition + defaultTargetPos;
        targetRotation = target.forward;

        // Without a hard reset, the camera smooths toward the new follow point from where it was.
        if (hardResetPosition)
        {
            transform.position = lastTargetPos;
        }
    }

    public void ResetRotation()
    {
        transform.localEulerAngles = wantedRotation;
    }

    public void SwitchCamera(bool toWorldCam = false, float duration = 1, EaseType easeType = EaseType.None, Transform target = null)
    {
        // Already following and asked to follow, so there is nothing to do.
        if (toWorldCam == false && worldCam == false)
        {
            return;
        }

        if (toWorldCam == true)
        {
            worldCam = true;

            // The same world target again starts no tween.
            if (worldTarget == target)
            {
                return;
            }

            worldTarget = target;
        }
        else
        {
            worldCam = false;
        }

        Tween c = tweenManager.GetNewTween();
        c.tweenName = "camSwitch";
        // This is the parameter, which hides the target field.
        c.tweenTarget = target;
        c.tweenEaseType = easeType;
        c.tweenDuration = duration;
        c.OnEnd = StopCameraSwitching;

        tweenManager.Add(c, false);

        // Stays true until the tween's OnEnd calls StopCameraSwitching, and keeps LateUpdate in
        // its follow branch.
        switchingCameras = true;
    }

    public void StopCameraSwitching()
    {
        switchingCameras = false;
    }

    private void OnPlayerDead()
    {
        // Only Normal gameplay freezes the camera on death.
        if (Singlet<GameState>.Instance.gameplayType == GameplayType.Normal)
        {
            StopFollowing(true);
        }
    }

    public void StopFollowing(bool stopAiming = false)
    {
        followTarget = false;
        keepAimStill = stopAiming;
        // Height damping tracks the player's speed, so a speed of 10 gives 2.
        damping = playerMotor.speed / 5;
    }

    private Vector3 ShortestAngle(Vector3 angle)
    {
        return new Vector3(ShortestAngle(angle.x), ShortestAngle(angle.y), ShortestAngle(angle.z));
    }

    /// <summary>
    /// Maps an angle into -180..180: 350 gives -10, 725 gives 5, and -200 gives 160.
    /// </summary>
    private float ShortestAngle(float angle)
    {
        if (angle == 0)
        {
            return angle;
        }

        if (angle > 360 || angle < -360)
        {
            angle %= 360;
        }

        if (angle > 180)
        {
            angle -= 360;
        }
        else if (angle < -180)
        {
            angle += 360;
        }

        return angle;
    }

    private void OnDrawGizmo()
    {
        // Draws a white line from the camera to its current aim point.
        if (transform != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine(transform.localPosition, targetPos + angleOffset);
        }
    }

    public void SpawnCam(Vector3 location, bool respawn = false)
    {
        keepAimStill = false;
        switch (Singlet<GameState>.Instance.gameplayType)
        {
            case GameplayType.Normal:
                // Normal mode faces the target forward, so the follow yaw read from it matches the
                // player's heading.
                target.localRotation = Quaternion.identity;
                ResetCamera(location);
                break;
            case GameplayType.LookBack:
                // LookBack turns the target 195 degrees about Y so the yaw it feeds the camera is
                // nearly reversed, then sets a low height and an aim offset with no swing.
                target.localRotation = Quaternion.Euler(new Vector3(0, 195f, 0));
                ResetCamera(location);

                SetHeight(-1f);
                SetTargetOffset(new Vector3(0, -0.8f, 0), false);
                break;
            default:
                break;
        }
    }

    public void RunCam()
    {
        switch (Singlet<GameState>.Instance.gameplayType)
        {
            case GameplayType.Normal:
                followTarget = true;
                ResetHeight();
                ResetLookAtTargetWeight();
                target.localRotation = Quaternion.identity;

                break;
            case GameplayType.LookBack:
                followTarget = true;
                target.localRotation = Quaternion.Euler(new Vector3(0, 195f, 0));
                // Unlike SpawnCam, this eases in: distance 4 over one second and the aim offset
                // with a swing.
                SetDistance(4f);
                SetHeight(-1f);
                SetTargetOffset(new Vector3(0, -0.2f, 0));
                break;
            default:
                break;
        }
    }

    public void SetFrustumObliqueness(float horizObl, float vertObl)
    {
        Camera cam = GetComponentInChildren<Camera>();
        Matrix4x4 proj = cam.projectionMatrix;
        // Entries (0,2) and (1,2) shift the frustum horizontally and vertically off center without
        // moving the camera.
        proj[0, 2] = horizObl;
        proj[1, 2] = vertObl;
        cam.projectionMatrix = proj;
    }
}
