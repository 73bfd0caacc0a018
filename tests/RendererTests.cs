/*
 * Drives a loaded renderer scene through EngineHost frames and checks what the shadow caster, the
 * GI manager, the instanced character and crowd drawers and the Utils helpers leave in shared
 * static state. Each test calls RendererScene.Load first and usually runs one frame before
 * asserting, because registration in CMRenderSettings, the shadow pass matrices and the instanced
 * draws appear only after a frame. Graphics.lastInstancedDraw and Graphics.instancedDrawCount
 * record the draw calls, so assertions read the last draw or the change in the count.
 */
using System.IO;
using System.Linq;
using Sollevia.Renderer;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class RendererTests
{
    [Fact]
    public void ShadowCasterFollowsCameraAndTargetAndHandsOnItsMatrices()
    {
        var s = RendererScene.Load();
        EngineHost.RunFrame();
        var caster = s.ShadowCaster;
        // The caster registers itself in CMRenderSettings and switches the feature flag on, and
        // its handle is hidden from the hierarchy with the projector parented under it.
        Assert.Same(caster, CMRenderSettings.shadowCaster);
        Assert.True(CMShadowCasterFeature.cmShadowCasterOn);
        Assert.Equal(HideFlags.HideInHierarchy, caster.shadowHandle.gameObject.hideFlags);
        Assert.Same(caster.shadowHandle, caster.projector.transform.parent);

        // The handle sits ahead of the camera by the flat distance to the character.
        float flat = Vector2.Distance(new Vector2(0, -6), new Vector2(1, 0));
        Assert.True(s.Camera.transform.position + s.Camera.transform.forward * flat == caster.shadowHandle.position);
        var projector = caster.projector.transform;
        // The pass's view matrix must be the inverse of the projector transform, so mapping the
        // view-space origin back gives the projector's world position.
        Assert.True(projector.position == CMShadowCasterPass.shadowViewMatrix.inverse.MultiplyPoint3x4(Vector3.zero));
        // The expected width grows with the distance and the tangent of 30 degrees; at 6.08 that
        // is about 3.51 times the camera aspect, and the projection's [0,0] entry must equal its
        // reciprocal.
        float size = flat * Mathf.Tan(30 * Mathf.Deg2Rad) * s.Camera.aspect;
        Assert.Equal(1 / size, CMShadowCasterPass.shadowProjectMatrix[0, 0], 4);

        // Disabling the caster clears the feature flag at once, but the handle object is gone only
        // after the next frame.
        caster.enabled = false;
        Assert.False(CMShadowCasterFeature.cmShadowCasterOn);
        EngineHost.RunFrame();
        Assert.False(caster.shadowHandle);
    }

    [Fact]
    public void ShadowAreaAndPassAreClamped()
    {
        var s = RendererScene.Load();
        EngineHost.RunFrame();
        var caster = s.ShadowCaster;
        // Each value lies outside its allowed range on purpose: near 0 is raised to 0.001, far 20
        // is cut to 10 and height 0.5 is raised to 1.
        caster.shadowAreaNearClip = 0;
        caster.shadowAreaFarClip = 20;
        caster.shadowAreaHigh = 0.5f;
        caster.SetShadowArea();
        Assert.Equal((0.001f, 10f, 1f), (caster.shadowAreaNearClip, caster.shadowAreaFarClip, caster.shadowAreaHigh));
        // With the height clamped to 1, the projector ends up one unit back along the handle's
        // local z axis.
        Assert.True(new Vector3(0, 0, -1) == caster.projector.transform.localPosition);

        caster.layerMask = 1 << 8;
        caster.shadowDepthBias = 5;
        caster.SetShadowPass();
        // A bias of 5 is capped at 1 when it is copied into the feature's shared settings, while
        // the layer mask passes through unchanged.
        Assert.Equal(1f, CMShadowCasterFeature.shadowSettings.shadowDepthBias);
        Assert.Equal(1 << 8, CMShadowCasterFeature.shadowSettings.layerMask.value);
    }

    [Fact]
    public void ASecondCasterOrManagerRemovesItself()
    {
        var s = RendererScene.Load();
        EngineHost.RunFrame();
        // Room.Logged returns everything logged while the action runs, so the duplicate warnings
        // can be searched afterwards.
        string log = Room.Logged(() =>
        {
            var caster = new GameObject("Second Caster").AddComponent<CMShadowCaster>();
            var gi = new GameObject("Second GI").AddComponent<GIManager>();
            EngineHost.RunFrame();
            // The second caster destroys only its component, while the second GI manager destroys
            // its whole GameObject.
            Assert.False(caster);
            Assert.False(gi.gameObject);
        });
        Assert.Contains("已经存在CMShadowCaster", log);
        Assert.Contains("已经存在GIManager", log);
        // The first instances must stay registered and working after the duplicates remove
        // themselves.
        Assert.Same(s.ShadowCaster, CMRenderSettings.shadowCaster);
        Assert.True(CMShadowCasterFeature.cmShadowCasterOn);
        Assert.True(s.ShadowCaster.shadowHandle);
        Assert.Same(s.GI, CMRenderSettings.giManager);
    }

    [Fact]
    public void BakedGIScalesACopyOfTheProbes()
    {
        var s = RendererScene.Load();
        EngineHost.RunFrame();
        // The manager keeps its own probe set and installs a scaled copy globally, so the two are
        // separate objects.
        Assert.NotSame(s.GI.lightProbes, LightmapSettings.lightProbes);
        var probes = LightmapSettings.lightProbes.bakedProbes;
        Assert.Equal(0.5f + 0.1f, probes[0][0, 0], 5);
        Assert.Equal(0.5f / 3, probes[0][1, 2], 5);
        Assert.All(s.GI.GetComponentsInChildren<ReflectionProbe>(), p => Assert.Equal(0.8f, p.intensity));

        // Each call scales the original coefficients, so calls do not compound.
        s.GI.SetAmbient(2, Color.black);
        s.GI.SetAmbient(2, Color.black);
        // The kept coefficient is 1, so intensity 2 with black ambient gives 2; a second call that
        // compounded would give 4.
        Assert.Equal(2f, LightmapSettings.lightProbes.bakedProbes[0][0, 0], 5);
        Assert.Equal(1f, s.GI.lightProbes.bakedProbes[0][0, 0], 5);
    }

    [Fact]
    public void NoProbesLogsTheError()
    {
        var s = RendererScene.Load();
        s.GI.lightProbes = null;
        Assert.Contains("找不到对应的 LightProbes 数据", Room.Logged(() => s.GI.LoadGI()));
        // With no probes present, SetAmbient must return without throwing.
        s.GI.SetAmbient(3, Color.white);
    }

    [Fact]
    public void CharacterInstancesDrawOnceAFrameWithTheirBlock()
    {
        var s = RendererScene.Load();
        int draws = Graphics.instancedDrawCount;
        EngineHost.RunFrame();
        EngineHost.RunFrame();
        // Two frames add four draws, which is one character draw and one crowd draw per frame.
        Assert.Equal(draws + 4, Graphics.instancedDrawCount);

        s.Characters.animationStateArray[1] = 5;
        s.Crowd.enabled = false;
        EngineHost.RunFrame();
        // With the crowd disabled, the last draw of the frame is the characters' draw.
        var (mesh, material, matrices, count, block) = Graphics.lastInstancedDraw;
        Assert.Equal(3, count);
        Assert.Same(s.Characters.matrixArray, matrices);
        // The block is filled from the scene's arrays every frame, so the change to index 1 shows
        // up in the very next draw.
        Assert.Equal(new[] { 0f, 5f, 2f }, block.GetFloatArray(Shader.PropertyToID("_AnimationState")));
        Assert.Equal(s.Characters.colorArray, block.GetVectorArray(Shader.PropertyToID("_BaseColor")));
        Assert.Equal("Hidden/Core/GPUInstance/Characters", material.shader.name);
        Assert.True(material.enableInstancing);
        Assert.Equal(10, material.GetInt(Shader.PropertyToID("_FPS")));
        Assert.Equal(5, material.GetFloat(Shader.PropertyToID("_EmissionIntensity")));
        Assert.True(material.IsKeywordEnabled("_EMISSION"));
        Assert.False(material.IsKeywordEnabled("_UNLIT"));
        Assert.Equal("Walk", material.GetTexture(Shader.PropertyToID("_AnimationMap1")).name);
    }

    [Fact]
    public void CrowdStandsOnThePositionMeshVertices()
    {
        var s = RendererScene.Load();
        EngineHost.RunFrame();
        var m = s.Crowd.matrixArray;
        Assert.Equal(4, m.Length);
        // The third crowd matrix is placed on the third vertex of the position mesh.
        Assert.True(new Vector3(1, 1, 7) == m[2].MultiplyPoint3x4(Vector3.zero));
        // The height is scaled only between 0.9 and 1.2, while the width stays exactly 1.
        Assert.All(m, x => Assert.InRange(x.MultiplyVector(Vector3.up).magnitude, 0.9f, 1.2f));
        Assert.All(m, x => Assert.Equal(1, x.MultiplyVector(Vector3.right).magnitude, 5));
        // Speed 10 divided by 40 and doubled gives an animator speed of 0.5.
        Assert.Equal(10 / 40f * 2, s.Crowd.GetComponent<Animator>().GetFloat(Animator.StringToHash("Speed")), 5);
        var offsets = Graphics.lastInstancedDraw.block.GetFloatArray(Shader.PropertyToID("_TimeOffset"));
        Assert.All(offsets, o => Assert.InRange(o, -0.2f, 0.2f));
    }

    [Fact]
    public void UtilsScreenshotAndPaths()
    {
        RendererScene.Load();
        string path = Path.Combine(Path.GetTempPath(), "l5-shot.jpg");
        Utils.ScreenShot(64, 32, path);
        var jpg = File.ReadAllBytes(path);
        // FF D8 is the JPEG start-of-image marker.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
        Assert.Null(Camera.main.targetTexture);
        // The folder is nested under a file, so writing fails; the camera's target texture must
        // still be reset to null.
        Assert.ThrowsAny<IOException>(() => Utils.ScreenShot(8, 8, Path.Combine(path, "no-folder", "x.jpg")));
        Assert.Null(Camera.main.targetTexture);

        // Everything before the Assets folder is dropped, and GetDirectoryName returns the part
        // after "Assets/" or an empty string when there is no folder.
        Assert.Equal("Assets/a/b.png", Utils.TrunToAssetsPath("/home/p/Assets/a/b.png"));
        Assert.Equal("a", Utils.GetDirectoryName("Assets/a/b.png"));
        Assert.Equal("", Utils.GetDirectoryName("b.png"));

        var go = new GameObject("Temp");
        // Destruction is deferred, so the object still exists until the frame ends.
        Utils.DestroyObject(go);
        Assert.True(go);
        EngineHost.RunFrame();
        Assert.False(go);
    }
}
