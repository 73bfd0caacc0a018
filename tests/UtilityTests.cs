/*
 * Tests shared helpers: ToolUtility's enum descriptions, the CreateColor hex parser, the plain
 * MySingleton, and SingletonMonoBehaviour, which finds or creates one component on an object named
 * after the type's full name. Scene-based tests call EngineHost.Clear first so that no holder is
 * left over from an earlier test.
 */
using System.ComponentModel;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UtilityTests
{
    /// <summary>
    /// This enum has no Description attribute, so the member name is used.
    /// </summary>
    enum Plain { Member }

    [Fact]
    public void EnumDescriptionIsTheDescriptionTextOrTheMemberName()
    {
        Assert.Equal("沙发", ToolUtility.GetEnumDescription(ResDataEnum.Sofa));
        Assert.Equal("Member", ToolUtility.GetEnumDescription(Plain.Member));
    }

    [Fact]
    public void CreateColorReadsSixHexDigits()
    {
        Color c = new Color().CreateColor("EDE44D");
        // The three hex pairs are read as 237, 228 and 77 out of 255, and a leading '#' is
        // ignored.
        Assert.Equal(new Color(237 / 255f, 228 / 255f, 77 / 255f), c);
        Assert.Equal(c, new Color().CreateColor("#EDE44D"));
    }

    [Theory]
    [InlineData("EDE4")]
    [InlineData("EDE44D0")]
    [InlineData("GGGGGG")]
    public void CreateColorGivesBlackForAnythingElse(string text)
    {
        // "GGGGGG" loses its letters g-z and is then too short.
        Assert.Equal(Color.black, new Color(1, 1, 1).CreateColor(text));
    }

    /// <summary>
    /// The public constructor is only for the type constraint; instances come from Instance.
    /// </summary>
    class Counter : MySingleton<Counter> { public Counter() { } }

    [Fact]
    public void MySingletonMakesOneInstanceAndExistsDoesNotCreate()
    {
        // Exists reports false until Instance is first read, and reading it does not create the
        // object.
        Assert.False(MySingleton<Counter>.Exists);
        Assert.Same(MySingleton<Counter>.Instance, MySingleton<Counter>.Instance);
        Assert.True(MySingleton<Counter>.Exists);
    }

    [Fact]
    public void SingletonMonoBehaviourCreatesOneHolderOnFirstUse()
    {
        EngineHost.Clear();
        var first = SingletonMonoBehaviour<MeshGridHandler>.instance;
        Assert.Same(first, SingletonMonoBehaviour<MeshGridHandler>.instance);
        // The holder created on first use is named after the type's full name, and GameObject.Find
        // can locate it by that name.
        Assert.Equal(typeof(MeshGridHandler).FullName, first.gameObject.name);
        Assert.Same(first.gameObject, GameObject.Find(typeof(MeshGridHandler).FullName));
    }

    class AsksInAwake : MonoBehaviour
    {
        public MeshGridHandler seen;
        void Awake() => seen = SingletonMonoBehaviour<MeshGridHandler>.instance;
    }

    [Fact]
    public void SingletonMonoBehaviourTakesTheSceneObjectsComponentBeforeItsAwake()
    {
        EngineHost.Clear();
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        var asker = new GameObject("Asker");
        asker.transform.SetParent(scene.transform);
        // The asker is added before the holder, so its Awake runs first when the scene is
        // activated.
        var seen = asker.AddComponent<AsksInAwake>();
        var holder = new GameObject(typeof(MeshGridHandler).FullName);
        holder.transform.SetParent(scene.transform);
        var placed = holder.AddComponent<MeshGridHandler>();
        scene.SetActive(true);
        // Both lookups find the component already placed in the scene instead of creating a second
        // holder.
        Assert.Same(placed, seen.seen);
        Assert.Same(placed, SingletonMonoBehaviour<MeshGridHandler>.instance);
        Assert.Single(holder.GetComponentsInChildren<MeshGridHandler>());
    }
}
