/*
 * Orbits the camera around Target: a left-button drag turns it and the scroll wheel zooms it. It
 * also fades out the room walls that would block the view. Update turns a drag into clamped pitch
 * and yaw, but ignores a drag whose press began over UI. It limits the yaw while a wall prop is
 * being edited, then refreshes prop handles and calls SetCamLookWall. LateUpdate places the camera
 * from those angles and the zoom distance. SetCamLookWall uses the signed angle between Target's
 * forward and the camera to choose which front/back and side walls to fade and deactivate, and the
 * props on those walls are hidden or shown with them.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class CameraMove : MonoBehaviour
{
    /// <summary>
    /// 鼠标的灵敏度
    /// </summary>
    public float MouseSensitivity = 5.0f;
    /// <summary>
    /// 垂直最大最小角度
    /// </summary>
    public Vector2 MaxminAngle = new Vector2(0, 45);

    /// <summary>
    /// Supplies the prop under edit, the model controllers whose props are hidden along with their
    /// walls, and the prop-handle refresh.
    /// </summary>
    public UIPanelCtrl m_UIPanelCtrl;

    /// <summary>
    /// Centre of the orbit; its forward direction is angle zero for the wall choice.
    /// </summary>
    public Transform Target;
    /// <summary>
    /// Zoom distance behind Target; LateUpdate keeps it within 3 to 5.
    /// </summary>
    private float distance = 4.2f;
    /// <summary>
    /// Pitch in degrees; Update keeps it inside MaxminAngle (0 to 45 by default).
    /// </summary>
    private float verticalAngle = 42f;
    [HideInInspector]
    public ObjectDirection currDir;
    private Vector3 backOffset;
    /// <summary>
    /// Yaw in degrees, clamped to -360..360 and then passed through LimitAngle.
    /// </summary>
    private float horizontalAngle;
    /// <summary>
    /// Degrees off a wall prop's facing beyond which LimitAngle stops further yaw.
    /// </summary>
    private float turnAwayAngle = 70f;
    private Vector2 AngleClamp = new Vector2(-360, 360);
    private float mouseScrollWheel;
    private float lastScrollWheel;
    /// <summary>
    /// Last yaw accepted by LimitAngle; once the camera is past turnAwayAngle, it is the value the
    /// yaw is pinned to.
    /// </summary>
    private float maxAngle = 0f;

    /// <summary>
    /// The side (Left/Right) wall that is currently hidden, or null; a pending hide callback
    /// deactivates it only while this field is not null.
    /// </summary>
    private GameObject wallLR;
    /// <summary>
    /// The front/back wall that is currently hidden, or null; it is paired with currDir.
    /// </summary>
    private GameObject wallFB;

    private Transform m_transform;
    private MeshRenderer f_rend;
    private MeshRenderer b_rend;
    private MeshRenderer l_rend;
    private MeshRenderer r_rend;

    /// <summary>
    /// Sampled only on the press, so a drag that starts over UI stays ignored until the button is
    /// released and pressed again.
    /// </summary>
    bool isUI;

    private void Awake()
    {
        m_transform = transform;
    }

    private void Start()
    {
        // The renderers must be looked up first, because SetCamLookWall reads them.
        InitWallMesh();
        SetCamLookWall();
    }

    private void InitWallMesh()
    {
        // Each of the four wall directions needs an entry in this list, since the Panel of each
        // Find result is used directly.
        var panelGridDatas = SingletonMonoBehaviour<MeshGridHandler>.instance.PanelGridDatas;
        f_rend = panelGridDatas.Find(Q => Q.Dir == ObjectDirection.Forward).Panel.GetComponent<MeshRenderer>();
        b_rend = panelGridDatas.Find(Q => Q.Dir == ObjectDirection.Back).Panel.GetComponent<MeshRenderer>();
        l_rend = panelGridDatas.Find(Q => Q.Dir == ObjectDirection.Left).Panel.GetComponent<MeshRenderer>();
        r_rend = panelGridDatas.Find(Q => Q.Dir == ObjectDirection.Right).Panel.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Wraps the value by 360 at most once, only when it is beyond ±360, then clamps it. Example:
    /// 370 becomes 10, then is clamped to min..max. LateUpdate also uses it for the zoom distance,
    /// where the 3..5 range means no wrap ever happens (2.5 becomes 3).
    /// </summary>
    private float ClampAngle(float value, float min, float max)
    {
        if (value < -360)
        {
            value += 360;
        }
        if (value > 360)
        {
            value -= 360;
        }

        return Mathf.Clamp(value, min, max);
    }

    /// <summary>
    /// While a wall prop is being edited, stops the horizontal orbit once the camera gets past
    /// turnAwayAngle degrees behind that prop's facing, so the prop stays in view. Floor props
    /// (Ground) are not limited.
    /// </summary>
    private float LimitAngle(float angle)
    {
        // Applies only while a prop is being edited whose direction is not Ground.
        if (m_UIPanelCtrl.ctrl != null && m_UIPanelCtrl.isStartEdit && m_UIPanelCtrl.ctrl.ModelDirType != ObjectDirection.Ground)
        {
            Transform target = m_UIPanelCtrl.ctrl.transform;
            float targetAngle = GetTargetAngle(target);
            // When the camera is 70° or more on the positive side, a yaw larger than maxAngle is
            // pinned back to maxAngle. A yaw that does not grow is accepted and becomes the new
            // maxAngle. Example: maxAngle 30 and targetAngle 75; a new yaw of 33 returns 30, while
            // a new yaw of 28 is kept and maxAngle becomes 28.
            if (targetAngle > 0)
            {
                if (targetAngle >= turnAwayAngle && angle > maxAngle)
                {
                    angle = maxAngle;
                    return angle;
                }
                maxAngle = angle;
            }
            else
            {
                // Mirror of the positive case: on the negative side a yaw below maxAngle is pinned
                // once the camera is 70° or more away.
                if (Mathf.Abs(targetAngle) >= turnAwayAngle && angle < maxAngle)
                {
                    angle = maxAngle;
                    return angle;
                }
                maxAngle = angle;
            }
        }
        return angle;
    }

    /// <summary>
    /// Returns the signed angle in degrees, from -180 to 180, between the target's forward and the
    /// direction from the target to the camera, with both flattened onto the horizontal plane. The
    /// sign is the y of the cross product, which uses only the x and z parts, so it is positive
    /// when the camera is to the target's right seen from above. An exactly aligned camera gets
    /// sign -1, so a camera directly behind the target gives -180.
    /// </summary>
    private float GetTargetAngle(Transform target)
    {
        Vector3 a = m_transform.position - target.position;
        Vector3 b = target.forward;
        Vector3 aProjPlane = a - Vector3.Project(a, Vector3.up);
        float angle = Vector3.Angle(b - Vector3.Project(b, Vector3.up), aProjPlane);
        float sign = Vector3.Cross(b, a).y > 0 ? 1 : -1;
        angle *= sign;

        return angle;
    }

    /// <summary>
    /// Picks the wall state from angle bands. On the positive side: 0–35 hides Back and shows Left;
    /// 35–55 hides Left and Back; 55–115 restores the hidden front/back wall; 115–135 hides Forward
    /// and Left; 135–180 shows Left. The negative side mirrors these bands with Right in place of
    /// Left. Example: an angle of 40 hides both the Left and the Back walls. The result depends
    /// only on direction, so zooming alone does not need to call this method.
    /// </summary>
    private void SetCamLookWall()
    {
        float angle = GetTargetAngle(Target);
        if (angle > 0)
        {
            if (angle >= 0 && angle < 35)
            {
                // A null wallFB means no front/back wall is hidden yet. The wall's props are
                // hidden at once, but the wall is deactivated only after its 0.2 s fade-out, and
                // only if it was not restored in the meantime.
                if (wallFB == null)
                {
                    wallFB = b_rend.gameObject;
                    currDir = ObjectDirection.Back;
                    SetWallPropState(ObjectDirection.Back, isState: false);
                    SetWallShowOrHide(ObjectDirection.Back, isState: false, callback: () =>
                     {
                         if (wallFB != null)
                         {
                             wallFB.SetActive(false);
                         }
                     });
                }
                else
                {
                    // A front/back wall is already tracked, so no new fade starts; only the Back
                    // props are set hidden again.
                    SetWallPropState(ObjectDirection.Back, isState: false);
                }


                if (wallLR != null)
                {
                    // The wall is reactivated before its fade-in so the tween can be seen.
                    // Clearing wallLR makes any earlier pending hide callback find null, so that
                    // callback does not deactivate the wall again.
                    wallLR.SetActive(true);
                    wallLR = null;

                    SetWallShowOrHide(ObjectDirection.Left, isState: true, callback: () =>
                    {
                        // The props return only after the wall has fully faded in.
                        SetWallPropState(ObjectDirection.Left, isState: true);
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Left, isState: true);
                }
            }
            // Near the corner, both the side wall and the back wall are hidden.
            if (angle >= 35 && angle < 55)
            {
                if (wallLR == null)
                {
                    wallLR = l_rend.gameObject;

                    SetWallPropState(ObjectDirection.Left, isState: false);
                    SetWallShowOrHide(ObjectDirection.Left, isState: false, callback: () =>
                    {
                        if (wallLR != null)
                        {
                            wallLR.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Left, isState: false);
                }

                if (wallFB == null)
                {
                    wallFB = b_rend.gameObject;
                    currDir = ObjectDirection.Back;

                    SetWallPropState(ObjectDirection.Back, isState: false);
                    SetWallShowOrHide(ObjectDirection.Back, isState: false, callback: () =>
                    {
                        if (wallFB != null)
                        {
                            wallFB.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Back, isState: false);
                }
            }
            // Side view: the front/back wall that was hidden comes back.
            if (angle >= 55 && angle < 115)
            {
                if (wallFB != null)
                {
                    wallFB.SetActive(true);
                    wallFB = null;

                    // currDir is still the previously hidden front or back wall, which is the one
                    // to restore; it is kept for the callback, as the camera may hide another
                    // wall before the fade ends.
                    ObjectDirection shownDir = currDir;
                    SetWallShowOrHide(shownDir, isState: true, callback: () =>
                       {
                           SetWallPropState(shownDir, isState: true);
                       });
                }
                else
                {
                    // With nothing hidden, this only re-shows the props of whichever wall currDir
                    // holds.
                    SetWallPropState(currDir, isState: true);
                }
            }
            // Behind the other corner, the Forward and Left walls are hidden.
            if (angle >= 115 && angle < 135)
            {
                if (wallFB == null)
                {
                    wallFB = f_rend.gameObject;
                    currDir = ObjectDirection.Forward;

                    SetWallPropState(ObjectDirection.Forward, isState: false);
                    SetWallShowOrHide(ObjectDirection.Forward, isState: false, callback: () =>
                    {
                        if (wallFB != null)
                        {
                            wallFB.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Forward, isState: false);
                }

                if (wallLR == null)
                {
                    wallLR = l_rend.gameObject;

                    SetWallPropState(ObjectDirection.Left, isState: false);
                    SetWallShowOrHide(ObjectDirection.Left, isState: false, callback: () =>
                    {
                        if (wallLR != null)
                        {
                            wallLR.SetActive(false);
                        }

                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Left, isState: false);
                }
            }
            // Looking from the front, the side wall is restored.
            if (angle >= 135 && angle < 180)
            {
                if (wallLR != null)
                {
                    wallLR.SetActive(true);
                    wallLR = null;

                    SetWallShowOrHide(ObjectDirection.Left, isState: true, callback: () =>
                    {
                        SetWallPropState(ObjectDirection.Left, isState: true);
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Left, isState: true);
                }
            }
        }
        else
        {
            // The camera is on the target's left, or exactly aligned with its forward.
            float absAngle = Mathf.Abs(angle);
            // The negative side tests upper-inclusive ranges (e.g. 135 < absAngle <= 180), while
            // the positive side uses lower-inclusive ones, so an angle of exactly 0 falls in no band.
            if (absAngle <= 180 && absAngle > 135)
            {
                if (wallFB == null)
                {
                    wallFB = f_rend.gameObject;
                    currDir = ObjectDirection.Forward;

                    SetWallPropState(ObjectDirection.Forward, isState: false);
                    SetWallShowOrHide(ObjectDirection.Forward, isState: false, callback: () =>
                    {
                        if (wallFB != null)
                        {
                            wallFB.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Forward, isState: false);
                }

                // The side wall is restored with the Right fade and props.
                if (wallLR != null)
                {
                    wallLR.SetActive(true);
                    wallLR = null;

                    SetWallShowOrHide(ObjectDirection.Right, isState: true, callback: () =>
                    {
                        SetWallPropState(ObjectDirection.Right, isState: true);
                    });
                }
            }
            // Corner band that hides the Right and Forward walls.
            if (absAngle <= 135 && absAngle > 115)
            {
                if (wallLR == null)
                {
                    wallLR = r_rend.gameObject;

                    SetWallPropState(ObjectDirection.Right, isState: false);
                    SetWallShowOrHide(ObjectDirection.Right, isState: false, callback: () =>
                    {
                        if (wallLR != null)
                        {
                            wallLR.SetActive(false);
                        }

                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Right, isState: false);
                }

                if (wallFB == null)
                {
                    wallFB = f_rend.gameObject;
                    currDir = ObjectDirection.Forward;

                    SetWallPropState(ObjectDirection.Forward, isState: false);
                    SetWallShowOrHide(ObjectDirection.Forward, isState: false, callback: () =>
                    {
                        if (wallFB != null)
                        {
                            wallFB.SetActive(false);
                        }

                    });
                }
            }
            // Mirror of the side-view band: the hidden front/back wall is restored.
            if (absAngle <= 115 && absAngle > 55)
            {
                if (wallFB != null)
                {
                    wallFB.SetActive(true);
                    wallFB = null;

                    ObjectDirection shownDir = currDir;
                    SetWallShowOrHide(shownDir, isState: true, callback: () =>
                    {
                        SetWallPropState(shownDir, isState: true);
                    });
                }
                else
                {
                    SetWallPropState(currDir, isState: true);
                }
            }
            // Corner band that hides the Back and Right walls.
            if (absAngle <= 55 && absAngle > 35)
            {
                if (wallFB == null)
                {
                    wallFB = b_rend.gameObject;
                    currDir = ObjectDirection.Back;

                    SetWallPropState(ObjectDirection.Back, isState: false);
                    SetWallShowOrHide(ObjectDirection.Back, isState: false, callback: () =>
                    {
                        if (wallFB != null)
                        {
                            wallFB.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Back, isState: false);
                }

                if (wallLR == null)
                {
                    wallLR = r_rend.gameObject;

                    SetWallPropState(ObjectDirection.Right, isState: false);
                    SetWallShowOrHide(ObjectDirection.Right, isState: false, callback: () =>
                    {
                        if (wallLR != null)
                        {
                            wallLR.SetActive(false);
                        }
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Right, isState: false);
                }
            }
            // Band that shows the Right wall.
            if (absAngle <= 35 && absAngle > 0)
            {
                if (wallLR != null)
                {
                    wallLR.SetActive(true);
                    wallLR = null;

                    SetWallShowOrHide(ObjectDirection.Right, isState: true, callback: () =>
                    {
                        SetWallPropState(ObjectDirection.Right, isState: true);
                    });
                }
                else
                {
                    SetWallPropState(ObjectDirection.Right, isState: true);
                }
            }
        }
    }

    /// <summary>
    /// Tweens the wall material's _DitherMask float to 1 to show the wall or 0 to hide it, linearly
    /// over 0.2 s, and invokes the callback when the tween ends. Only the four wall directions map
    /// to a material. Renderer.material gives this renderer its own material instance, so other
    /// walls are not affected.
    /// </summary>
    private void SetWallShowOrHide(ObjectDirection type, bool isState, Action callback = null)
    {
        float f = 1;
        Material material = null;
        switch (type)
        {
            case ObjectDirection.Forward:
                material = f_rend.material;
                break;
            case ObjectDirection.Back:
                material = b_rend.material;
                break;
            case ObjectDirection.Left:
                material = l_rend.material;
                break;
            case ObjectDirection.Right:
                material = r_rend.material;
                break;
        }

        if (!isState)
        {
            f = 0;
        }
        material.DOFloat(
            f,
            "_DitherMask",
            0.2f
            ).SetEase(Ease.Linear).OnComplete(() =>
            {
                callback?.Invoke();
            }
        );
    }

    /// <summary>
    /// Activates or deactivates each model controller in m_UIPanelCtrl.modelControllers whose
    /// ModelDirType equals dir.
    /// </summary>
    private void SetWallPropState(ObjectDirection dir, bool isState)
    {
        for (int i = 0; i < m_UIPanelCtrl.modelControllers.Count; i++)
        {
            if (m_UIPanelCtrl.modelControllers[i].ModelDirType == dir)
            {
                m_UIPanelCtrl.modelControllers[i].gameObject.SetActive(isState);
            }
        }
    }

    /// <summary>
    /// Returns false only when that wall's GameObject is inactive, which happens after its hide
    /// fade has finished. During a fade, and for directions other than the four walls, it returns
    /// true.
    /// </summary>
    public bool GetCurrCameraDir(ObjectDirection dir)
    {
        bool isState = true;
        switch (dir)
        {
            case ObjectDirection.Forward:
                if (!f_rend.gameObject.activeSelf)
                {
                    isState = false;
                }
                break;
            case ObjectDirection.Back:
                if (!b_rend.gameObject.activeSelf)
                {
                    isState = false;
                }
                break;
            case ObjectDirection.Left:
                if (!l_rend.gameObject.activeSelf)
                {
                    isState = false;
                }
                break;
            case ObjectDirection.Right:
                if (!r_rend.gameObject.activeSelf)
                {
                    isState = false;
                }
                break;
        }

        return isState;
    }

    void LateUpdate()
    {
        mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel");
        // The scroll axis is scaled by 10 before the clamp. Example: a distance of 4.2 with a
        // scroll of 0.1 becomes 3.2.
        distance -= mouseScrollWheel * 10;
        distance = ClampAngle(distance, 3, 5);

        Quaternion mRotation = Quaternion.Euler(verticalAngle, horizontalAngle, 0);
        backOffset = new Vector3(0, 0, -distance);
        // The rotated (0,0,-distance) puts the camera distance units behind Target along its view
        // direction, so the camera looks straight at Target.
        Vector3 cameraPos = mRotation * backOffset + Target.position;
        m_transform.rotation = mRotation;
        m_transform.position = cameraPos;

        // Handles are refreshed whenever the scroll value changes, including the frame it drops
        // back to 0.
        if (mouseScrollWheel != lastScrollWheel)
        {
            m_UIPanelCtrl.RefreshPropHandlePos();
            lastScrollWheel = mouseScrollWheel;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            isUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        }

        if (Input.GetMouseButton(0) && !isUI)
        {
            verticalAngle -= Input.GetAxis("Mouse Y") * MouseSensitivity;
            horizontalAngle += Input.GetAxis("Mouse X") * MouseSensitivity;

            // Pitch is clamped to MaxminAngle; yaw is wrapped and clamped first, then limited by
            // LimitAngle.
            verticalAngle = ClampAngle(verticalAngle, MaxminAngle.x, MaxminAngle.y);
            horizontalAngle = ClampAngle(horizontalAngle, AngleClamp.x, AngleClamp.y);
            horizontalAngle = LimitAngle(horizontalAngle);

            m_UIPanelCtrl.RefreshPropHandlePos();
            // Walls are re-evaluated only while dragging.
            SetCamLookWall();
        }
    }
}
