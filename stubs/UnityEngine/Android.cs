// Stand-in for Unity's Android Java bridge: on this PC player there is no Java side, so proxies are
// never called and every permission counts as granted, as in the Unity editor.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public static bool HasUserAuthorizedPermission(string permission)
        {
            return true;
        }

        public static void RequestUserPermissions(string[] permissions)
        {
        }
    }
}
