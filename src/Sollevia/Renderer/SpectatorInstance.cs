/*
 * Draws a crowd with one copy of modelMesh at each vertex of posisionMesh, placed through this
 * object's transform. Each copy gets a random height scale of 0.9–1.2 and a random animation time
 * offset of ±0.2, passed in through the block. Every frame, Render sets one shared color and time
 * slider on the material and drives the Animator's Speed parameter. Without posisionMesh, Awake
 * stops early and nothing is drawn.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevia.Renderer
{
    [RequireComponent(typeof(Animator))]
    public class SpectatorInstance : BaseInstance
    {
        private static readonly string shaderPath = "Hidden/Core/GPUInstance/VertexAnimation";
        private static readonly int timeOffsetId = Shader.PropertyToID("_TimeOffset");
        private static readonly int timeSliderId = Shader.PropertyToID("_TimeSlider");
        private static readonly int animationMapId = Shader.PropertyToID("_AnimationMap");
        private static readonly int speedId = Animator.StringToHash("Speed");

        [SerializeField] private Texture2D animationMap;
        [SerializeField] private Mesh posisionMesh;
        [Range(0, 1)] public float timeSlider;
        public Color color = Color.red;
        [Range(0, 3)] public float timeScale = 1;

        private Animator animator;
        /// <summary>
        /// Frame count of the animation map. It is 10 until a map is bound, then the texture height
        /// (one row per frame).
        /// </summary>
        private int mapFrames = 10;
        private float[] timeOffsetArray;

        protected override void SendMapToGPU()
        {
            base.SendMapToGPU();
            if (!material)
            {
                return;
            }

            if (animationMap)
            {
                mapFrames = animationMap.height;
                material.SetTexture(animationMapId, animationMap);
            }
        }

        protected override void Render(Mesh m_mesh, Material m_material, ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.Off)
        {
            if (!posisionMesh)
            {
                return;
            }

            // The float cast avoids integer division. Example: fps 10 with a 50-row map gives 0.2,
            // and timeScale 1.5 makes Speed 0.3.
            float realSpeed = fps / (float)mapFrames;
            animator.SetFloat(speedId, realSpeed * timeScale);
            // Material-level values, so every copy shares the same slider and color. They are set
            // every frame so inspector edits show.
            material.SetFloat(timeSliderId, timeSlider);
            material.SetColor(baseColorId, color);
            base.Render(m_mesh, m_material, m_shadowCastingMode);
        }

        protected override void InitializeBlock()
        {
            block = new MaterialPropertyBlock();
            // Offsets are set once here, so SetBlock has nothing to refresh per frame.
            block.SetFloatArray(timeOffsetId, timeOffsetArray);
        }

        protected override void SetBlock()
        {

        }

        private void Awake()
        {
            if (!posisionMesh)
            {
                return;
            }

            InitializeMaterial(shaderPath);
            SendMapToGPU();
            animator = gameObject.GetComponent<Animator>();

            //批量化渲染数据
            matrixArray = new Matrix4x4[posisionMesh.vertexCount];
            // One instance per position-mesh vertex, indexed the same as matrixArray.
            timeOffsetArray = new float[posisionMesh.vertexCount];
            for (int i = 0; i < posisionMesh.vertexCount; i++)
            {
                Vector3 pos = new Vector3(posisionMesh.vertices[i].x, posisionMesh.vertices[i].y, posisionMesh.vertices[i].z);
                Vector3 scale = new Vector3(1, Random.Range(0.9f, 1.2f), 1);
                // The transform is captured once, so moving this object later does not move the
                // crowd.
                matrixArray[i] = transform.localToWorldMatrix * Matrix4x4.TRS(pos, Quaternion.identity, scale);
                timeOffsetArray[i] = Random.Range(-0.2f, 0.2f);
            }
        }

        private void OnValidate()
        {
            // Rebuilds only the material. The instance matrices and offsets from Awake are kept.
            InitializeMaterial(shaderPath);
            SendMapToGPU();
        }

        private void Update()
        {
            Render(modelMesh, material, ShadowCastingMode.Off);
        }
    }
}
