/// <summary>
/// Creates one shared T per type on the first Instance access, with double-checked locking so that
/// concurrent first calls build it only once; Exists tells whether it has been created.
/// </summary>
public class MySingleton<T> where T : new()
{
    private static T instance;
    private static readonly object _lock = new object();
    protected MySingleton() { }
    public static bool Exists
    {
        get
        {
            return (instance != null);
        }
    }
    public static T Instance
    {
        get
        {
            // 이중검사 블록 : 컴파일러와 메모리 조작의 최적화(instance 캐시)에 대응한 코드
            if (instance == null)
            {
                // Global Lock : 여기에서 해결함.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new T();
                    }
                }
            }
            return instance;
        }
    }
}
