/*
 * Base class for components that draw one mesh many times in a single GPU-instanced call. A
 * subclass builds a material from a shader path and binds its textures. Each frame it calls
 * Render, which builds the per-instance property block once through InitializeBlock, refreshes it
 * through SetBlock, and then draws one copy for each entry in matrixArray. matrixArray and
 * colorArray are filled by subclasses or by outside code, and matrixArray must be set before
 * Render reaches the draw.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sollevia.Renderer
{
    public abstract class BaseInstance : MonoBehaviour
    {
        protected static readonly int baseColorId = Shader.PropertyToID("_BaseColor");

        protected static readonly int baseMapId = Shader.PropertyToID("_BaseMap");

        [SerializeField] protected Mesh modelMesh;
        [SerializeField] protected Texture2D baseMap;

        /// <summary>
        /// 批量化写入矩阵数据
        /// </summary>
        [System.NonSerialized] public Matrix4x4[] matrixArray;

        /// <summary>
        /// 批量化写入颜色数据
        /// </summary>
        [System.NonSerialized] public Vector4[] colorArray;

        /// <summary>
        /// Animation playback rate. Subclasses hand it to their shaders.
        /// </summary>
        [SerializeField] protected int fps = 10;

        protected Material material;
        protected MaterialPropertyBlock block;

        /// <summary>
        /// 初始化模型材质
        /// </summary>
        protected virtual void InitializeMaterial(string shaderPath)
        {
            // The instance made by an earlier call (OnValidate runs on each inspector change) is
            // destroyed, not left behind.
            if (material)
            {
                Utils.DestroyObject(material);
            }

            material = new Material(Shader.Find(shaderPath));
            // Graphics.DrawMeshInstanced requires a material with instancing enabled.
            material.enableInstancing = true;
        }

        /// <summary>
        /// 发送贴图数据[子类可重载]
        /// </summary>
        protected virtual void SendMapToGPU()
        {
            if (!material)
            {
                return;
            }

            if (baseMap)
            {
                material.SetTexture(baseMapId, baseMap);
            }
        }

        /// <summary>
        /// 初始化材质属性参数
        /// </summary>
        protected abstract void InitializeBlock();

        /// <summary>
        /// 写入材质属性参数【子类实现】
        /// </summary>
        protected abstract void SetBlock();

        /// <summary>
        /// 材质实例化进行渲染
        /// </summary>
        protected virtual void Render(Mesh m_mesh, Material m_material, ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.Off)
        {
            if (!m_mesh || !m_material)
            {
                return;
            }
            
            // The block is created only on the first draw. Data written in InitializeBlock stays
            // until a subclass rebuilds the block.
            if (block == null)
            {
                InitializeBlock();
            }

            // Runs every frame after the block exists, so per-frame values reach the shader before
            // the draw.
            SetBlock();

            // Draws submesh 0 only, once per matrixArray entry, on this GameObject's layer, with
            // shadow receiving turned off.
            Graphics.DrawMeshInstanced(m_mesh, 0, m_material, matrixArray, matrixArray.Length, block,
                m_shadowCastingMode, false, gameObject.layer);
        }
    }
}
