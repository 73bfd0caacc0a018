/*
 * Instanced renderer for characters animated from up to three baked textures (idle, walk, action)
 * in the character GPU-instance shader. Awake, and every inspector change, rebuilds the material
 * with the frame rate, emission intensity, unlit and emission keywords and shadow mode, then binds
 * the textures. Per-instance colors go into the block only when the block is built, while
 * animationStateArray is rewritten into the block on every frame's draw. Callers supply
 * matrixArray, colorArray and animationStateArray.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevia.Renderer
{
    public class CharacterInstance : BaseInstance
    {
        private static readonly string shaderPath = "Hidden/Core/GPUInstance/Characters";
        private static readonly string UnlitKeyWord = "_UNLIT";
        private static readonly string EmissionKeyWord = "_EMISSION";

        private static readonly int idleMapId = Shader.PropertyToID("_AnimationMap0");
        private static readonly int walkMapId = Shader.PropertyToID("_AnimationMap1");
        private static readonly int actionMapId = Shader.PropertyToID("_AnimationMap2");
        private static readonly int animationStateId = Shader.PropertyToID("_AnimationState");
        private static readonly int fpsId = Shader.PropertyToID("_FPS");

        private static readonly int emissionIntensityId = Shader.PropertyToID("_EmissionIntensity");

        [SerializeField] private Texture2D idleMap;
        [SerializeField] private Texture2D walkMap;
        [SerializeField] private Texture2D actionMap;
        [SerializeField] private bool isUnLit;
        [SerializeField] private bool castShadow;
        [SerializeField] private bool isEmission;
        [SerializeField] private float emissionIntensity = 5;

        private ShadowCastingMode shadowCastingMode;

        [System.NonSerialized]
        public float[] animationStateArray;

        protected override void InitializeMaterial(string shaderPath)
        {
            base.InitializeMaterial(shaderPath);

            // fps is sent as an integer. Emission intensity is written even when the emission
            // keyword is off.
            material.SetInt(fpsId, base.fps);
            material.SetFloat(emissionIntensityId, emissionIntensity);

            if (isUnLit)
            {
                material.EnableKeyword(UnlitKeyWord);
            }
            else
            {
                material.DisableKeyword(UnlitKeyWord);
            }

            if (isEmission)
            {
                material.EnableKeyword(EmissionKeyWord);
            }
            else
            {
                material.DisableKeyword(EmissionKeyWord);
            }

            // Shadow mode is decided only here, so changing castShadow takes effect when the
            // material is rebuilt.
            if (castShadow)
            {
                shadowCastingMode = ShadowCastingMode.On;
            }
            else
            {
                shadowCastingMode = ShadowCastingMode.Off;
            }
        }

        protected override void SendMapToGPU()
        {
            base.SendMapToGPU();
            if (!material)
            {
                return;
            }

            if (idleMap)
            {
                material.SetTexture(idleMapId, idleMap);
            }

            if (walkMap)
            {
                material.SetTexture(walkMapId, walkMap);
            }

            if (actionMap)
            {
                material.SetTexture(actionMapId, actionMap);
            }
        }

        protected override void InitializeBlock()
        {
            block = new MaterialPropertyBlock();
            // Colors are copied into the block only here. Render calls this once, and RefreshBlock
            // calls it again on demand.
            block.SetVectorArray(baseColorId, colorArray);
        }

        protected override void SetBlock()
        {
            // Rewritten every frame, so edits to animationStateArray elements show on the next
            // draw without a refresh.
            block.SetFloatArray(animationStateId, animationStateArray);
        }

        /// <summary>
        /// 每次更改动画状态中的贴图数据后都需要刷新 block 来更新数据
        /// </summary>
        public void RefreshBlock()
        {
            // Replaces the whole block. The next Render's SetBlock puts the animation states back
            // into the new block.
            InitializeBlock();
        }

        private void Awake()
        {
            InitializeMaterial(shaderPath);
            SendMapToGPU();
        }

        private void OnValidate()
        {
            // Recreates the material on each inspector change; the previous instance is destroyed.
            InitializeMaterial(shaderPath);
            SendMapToGPU();
        }

        private void Update()
        {
            // Draws every frame. Nothing appears until modelMesh and the material exist.
            Render(modelMesh, material, shadowCastingMode);
        }
    }
}
