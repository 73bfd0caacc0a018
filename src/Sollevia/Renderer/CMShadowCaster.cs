/*
 * Follows the main camera with a hidden frame and publishes an orthographic shadow view and
 * projection matrix to CMShadowCasterPass every frame. When
 * CMRenderSettings.ShadowSettings.cmShadowEnable is set, enabling finds or creates a hidden handle
 * object with a child projector set back by shadowAreaHigh. It also sets
 * CMShadowCasterFeature.cmShadowCasterOn and copies the layer mask and depth bias into the
 * feature's settings. Disabling destroys the handle together with its child and clears the flag.
 * Update moves the handle, resizes the projection to cover the camera's view at the character, and
 * then rebuilds both matrices.
 */
using UnityEngine;

namespace Sollevia.Renderer
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class CMShadowCaster : MonoBehaviour
    {
        public float shadowAreaNearClip = 0.3f;
        public float shadowAreaFarClip = 6;
        public float shadowAreaHigh = 3.5f;
        public Transform characterTarget;
        public LayerMask layerMask = -1;
        public float shadowDepthBias = 0.001f;

        /// <summary>
        /// Half-width of the square orthographic box. It stays at 1 until a characterTarget has
        /// been seen.
        /// </summary>
        private float projectorSize = 1;
        private const string shadowProjectorName = "Shadow Projector";
        private const string shadowHandleName = "Shadow Handle";

        [HideInInspector] public Transform shadowHandle;
        [HideInInspector] public GameObject projector;

        private Transform CreateShadowHandle()
        {
            // Reuses an object with this name if one is found, so a second activation (OnEnable
            // followed by Start) does not create another handle.
            GameObject go = GameObject.Find(shadowHandleName);
            if (!go)
            {
                go = new GameObject(shadowHandleName);
            }

            go.hideFlags = HideFlags.HideInHierarchy;
            return go.transform;
        }

        private GameObject CreateShadowProjector()
        {
            GameObject go = GameObject.Find(shadowProjectorName);
            if (!go)
            {
                go = new GameObject(shadowProjectorName);
            }

            go.transform.parent = shadowHandle;
            go.transform.localEulerAngles = Vector3.zero;
            // Places the projector shadowAreaHigh units behind the handle along its local z axis.
            // The near and far clips are measured from this point.
            go.transform.localPosition = new Vector3(0, 0, -shadowAreaHigh);
            return go;
        }

        private void CreateShadowCaster()
        {
            shadowHandle = CreateShadowHandle();
            projector = CreateShadowProjector();
            CMShadowCasterFeature.cmShadowCasterOn = true;
        }

        private void ReleaseShadowCaster()
        {
            if (shadowHandle)
            {
                Utils.DestroyObject(shadowHandle.gameObject);
            }
            CMShadowCasterFeature.cmShadowCasterOn = false;
        }

        private void SetShadowHandleTransform()
        {
            if (characterTarget)
            {
                // Uses only the ground-plane distance from the camera to the character. Example: a
                // camera at (0,10,-10) and a character at (0,0,0) give length 10. A 60° FOV then
                // gives projectorSize 10·tan30° ≈ 5.77, and a 16:9 aspect scales that to about
                // 10.26.
                Vector2 v1 = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.z);
                Vector2 v2 = new Vector2(characterTarget.position.x, characterTarget.position.z);
                float length = Vector2.Distance(v1, v2);
                shadowHandle.position = Camera.main.transform.position + Camera.main.transform.forward * length;
                projectorSize = length * Mathf.Tan(Camera.main.fieldOfView * Mathf.Deg2Rad * 0.5f);
                // Max with 1 keeps the vertical size for portrait views, where aspect is below 1.
                projectorSize *= Mathf.Max(Camera.main.aspect, 1);
            }

            // Rotation always comes from this component's transform, so rotating this object aims
            // the shadow projection.
            shadowHandle.rotation = transform.rotation;
        }

        /// <summary>
        /// Builds a world-to-view matrix with rows right, up and -forward, so the view looks down
        /// -z. It then applies a translation by -position, which moves the projector to the origin.
        /// </summary>
        private static Matrix4x4 GetViewMatrix(Vector3 rightDir, Vector3 upDir, Vector3 forwardDir, Vector3 position)
        {
            Matrix4x4 rotCameraMatrix = new Matrix4x4(
                new Vector4(rightDir.x, upDir.x, -forwardDir.x, 0),
                new Vector4(rightDir.y, upDir.y, -forwardDir.y, 0),
                new Vector4(rightDir.z, upDir.z, -forwardDir.z, 0),
                new Vector4(0, 0, 0, 1)
            );

            Matrix4x4 transCameraMatrix = new Matrix4x4(new Vector4(1, 0, 0, 0),
                new Vector4(0, 1, 0, 0),
                new Vector4(0, 0, 1, 0),
                new Vector4(-position.x, -position.y, -position.z, 1));
            return rotCameraMatrix * transCameraMatrix;
        }

        /// <summary>
        /// Uses the OpenGL-style convention: view z = -near maps to -1 and z = -far maps to +1.
        /// Example: near 0.3 and far 6 give a z scale of 2/(0.3-6) ≈ -0.351.
        /// </summary>
        private static Matrix4x4 GetOrthographicMatrix(float left, float right, float bottom,
            float top, float near, float far)
        {
            Matrix4x4 orthoMatrix = new Matrix4x4
                (new Vector4(2f / (right - left), 0, 0, 0),
                    new Vector4(0, 2f / (top - bottom), 0, 0),
                    new Vector4(0, 0, 2f / (near - far), 0),
                    new Vector4((left + right) / (left - right), (bottom + top) / (bottom - top),
                        (near + far) / (near - far), 1));
            return orthoMatrix;
        }

        public void SetVPMatrix()
        {
            // Takes the projector's axes and position, which Update has just refreshed through the
            // handle.
            Matrix4x4 viewMatrix = GetViewMatrix(projector.transform.right, projector.transform.up,
                projector.transform.forward, projector.transform.position);
            Matrix4x4 projectMatrix = GetOrthographicMatrix(-projectorSize, projectorSize, -projectorSize, projectorSize,
                shadowAreaNearClip, shadowAreaFarClip);
            CMShadowCasterPass.shadowViewMatrix = viewMatrix;
            CMShadowCasterPass.shadowProjectMatrix = projectMatrix;
        }

        /// <summary>
        /// Requires projector to be set, which only happens in CreateShadowCaster. Moving the
        /// projector here applies a clamped height right away.
        /// </summary>
        public void SetShadowArea()
        {
            shadowAreaNearClip = Mathf.Clamp(shadowAreaNearClip, 0.001f, 1);
            shadowAreaFarClip = Mathf.Clamp(shadowAreaFarClip, 1, 10);
            shadowAreaHigh = Mathf.Clamp(shadowAreaHigh, 1, 10);
            projector.transform.localPosition = new Vector3(0, 0, -shadowAreaHigh);
        }

        public void SetShadowPass()
        {
            // The bias is clamped to 0.001–1 before the feature sees it.
            shadowDepthBias = Mathf.Clamp(shadowDepthBias, 0.001f, 1);
            CMShadowCasterFeature.shadowSettings.layerMask = layerMask;
            CMShadowCasterFeature.shadowSettings.shadowDepthBias = shadowDepthBias;
        }

        public void SetActive(bool state)
        {
            if (state == true)
            {
                CreateShadowCaster();
            }
            else
            {
                ReleaseShadowCaster();
            }
        }

        private void Awake()
        {
            // Only one caster is allowed; a second copy removes itself, but the existing one stays
            // registered. Disabled first, the copy gets no OnEnable before the deferred destroy.
            if (CMRenderSettings.shadowCaster)
            {
                // Disabled before destruction so OnEnable and Start skip activation through their
                // enabled checks.
                enabled = false;
                Utils.DestroyObject(this);
                Debug.LogError("已经存在CMShadowCaster，请勿重复创建！");
                return;
            }

            CMRenderSettings.shadowCaster = this;
        }

        private void Update()
        {
            // projector is null until the caster is activated, so nothing is published while
            // shadows are off.
            if (!projector) return;

            // The handle is moved first so the matrices use this frame's position and size.
            SetShadowHandleTransform();
            SetVPMatrix();
        }

        private void OnEnable()
        {
            // Registers again on each enable and activates only when shadows are globally on.
            CMRenderSettings.shadowCaster = this;
            if (CMRenderSettings.ShadowSettings.cmShadowEnable && enabled)
            {
                SetActive(true);
                SetShadowPass();
            }
        }

        private void OnDisable()
        {
            // ReleaseShadowCaster handles a missing handle, so this is also harmless when shadows
            // were never activated.
            SetActive(false);
        }

        private void Start()
        {
            // Repeats the OnEnable work. Because the handle and projector are looked up by name,
            // the second activation reuses them.
            CMRenderSettings.shadowCaster = this;

            if (CMRenderSettings.ShadowSettings.cmShadowEnable && enabled)
            {
                SetActive(true);
                SetShadowPass();
            }
        }

        private void OnDestroy()
        {
            // A copy that removed itself never registered and leaves the shared shadow alone.
            if (CMRenderSettings.shadowCaster == this)
            {
                ReleaseShadowCaster();
            }
        }
    }
}
