/*
 * Loads a baked LightProbes asset into the scene lighting and scales indirect light at runtime.
 * LoadGI installs a copy of the asset, keeps the asset's probe coefficients as a baseline with a
 * scratch array of the same size, and collects the child ReflectionProbes. SetAmbient writes the
 * scaled baseline plus an ambient color into the active probes, and SetReflection sets each
 * collected probe's intensity. Only the first instance registers in CMRenderSettings.giManager.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevia.Renderer
{
    /// <summary>
    /// 烘焙GI管理器
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class GIManager : MonoBehaviour
    {
        [Range(0, 5)] public float ambientScale = 1;
        [Range(0, 5)] public float reflectionScale = 1;
        public Color addAmbientColor = Color.black;
        public LightProbes lightProbes;

        /// <summary>
        /// Static, so the baseline and scratch arrays are shared by every GIManager.
        /// </summary>
        private static SphericalHarmonicsL2[] constSHs;
        private static SphericalHarmonicsL2[] tempSHs;
        private ReflectionProbe[] reflectionProbes;

        /// <summary>
        /// 应用光照探针数据
        /// </summary>
        private static void ApplyLightProbes(LightProbes m_lightProbes)
        {
            // Instantiate installs a copy, so later edits to the scene probes do not touch the
            // asset.
            LightmapSettings.lightProbes = Instantiate(m_lightProbes);
        }

        private void InitializeExtraBakedProbes()
        {
            if (lightProbes != null)
            {
                constSHs = lightProbes.bakedProbes;
                // Scratch buffer reused by every SetAmbient call.
                tempSHs = new SphericalHarmonicsL2[constSHs.Length];
            }
            else
            {
                tempSHs = null;
                constSHs = null;
            }
        }

        private void InitializeReflectionProbes()
        {
            reflectionProbes = GetComponentsInChildren<ReflectionProbe>();
        }

        /// <summary>
        /// 加载光照数据
        /// </summary>
        public void LoadGI()
        {
            if (lightProbes != null)
            {
                ApplyLightProbes(lightProbes);
            }
            else
            {
                Debug.LogError("找不到对应的 LightProbes 数据");
            }

            InitializeExtraBakedProbes();

            InitializeReflectionProbes();
        }

        /// <summary>
        /// 设置间接光照的强度
        /// </summary>
        /// <param name="scale">缩放系数</param>
        /// <param name="addColor">增加的环境色</param>
        public void SetAmbient(float scale, Color addColor)
        {
            // Both arrays stay null until LoadGI runs with an asset assigned.
            if (constSHs == null || tempSHs == null)
            {
                return;
            }

            for (int i = 0; i < constSHs.Length; i++)
            {
                // Example: scale 0.5 halves every coefficient before addColor is added. Scale 1
                // with black gives back the baseline. Because each call starts from the baseline,
                // repeated calls do not compound.
                tempSHs[i] = constSHs[i] * scale;
                tempSHs[i].AddAmbientLight(addColor);
            }

            // Writes into the probes installed by LoadGI.
            LightmapSettings.lightProbes.bakedProbes = tempSHs;
        }

        /// <summary>
        /// 设置反射的强度
        /// </summary>
        /// <param name="scale">缩放系数</param>
        public void SetReflection(float scale)
        {
            if (reflectionProbes == null)
            {
                return;
            }

            foreach (var reflectionProbe in reflectionProbes)
            {
                if (reflectionProbe)
                {
                    // The scale replaces the intensity outright; it is not multiplied with the old
                    // value.
                    reflectionProbe.intensity = scale;
                }
            }
        }

        private void DisallowMulti()
        {
            if (CMRenderSettings.giManager)
            {
                // Removes the whole GameObject, not just this component.
                Utils.DestroyObject(gameObject);
                Debug.LogError("已经存在GIManager，请勿重复创建");
                return;
            }

            CMRenderSettings.giManager = this;
        }

        private void Awake()
        {
            DisallowMulti();
        }

        private void Start()
        {
            CMRenderSettings.giManager = this;
            // LoadGI must run before the setters, because it creates the arrays they read.
            LoadGI();
            SetAmbient(ambientScale, addAmbientColor);
            SetReflection(reflectionScale);
        }
    }
}
