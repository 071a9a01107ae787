using UnityEngine;

/// <summary>
/// Instance is the one component on the GameObject named "(singleton) " + the type's name, made
/// there on first use and kept across scene loads.
/// </summary>
public class SingletonWithMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a new one is made.
            if (instance == null)
            {
                string objectName = "(singleton) " + typeof(T).Name;
                GameObject singleton = GameObject.Find(objectName) ?? new GameObject(objectName);
                instance = singleton.GetComponent<T>() ?? singleton.AddComponent<T>();
                DontDestroyOnLoad(singleton);
            }
            return instance;
        }
    }
}
