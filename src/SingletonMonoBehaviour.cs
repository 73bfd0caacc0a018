using UnityEngine;

/// <summary>
/// 유니티 오브젝트 기반 Singleton 스크립트입니다.
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    /// <summary>
    /// Cached instance; Awake overwrites it with the component on whichever object wakes, so a
    /// scene-placed instance replaces a lazily created one.
    /// </summary>
    protected static T _classInstance;

    public static T instance
    {
        get
        {
            if (_classInstance == null)
            {
                // 클래스 명을 가져옵니다.
                string className = typeof(T).FullName;

                // Looks up an existing object named after the full type name before creating one,
                // so a scene object with that exact name is reused.
                GameObject go = GameObject.Find(className);
                if (!go)
                {
                    // Only a newly created holder object is kept across scene loads; a found scene
                    // object is left to its scene.
                    go = new GameObject(className);
                    DontDestroyOnLoad(go);
                }

                // A found scene object may hold the component before its Awake has run; the
                // component is added only when the object has none.
                _classInstance = go.GetComponent<T>();
                if (_classInstance == null)
                {
                    _classInstance = go.AddComponent<T>();
                }
                _classInstance.enabled = true;
            }

            return _classInstance;
        }
    }

    protected virtual void Awake()
    {
        _classInstance = GetComponent<T>();
    }
}
