// Stand-in for Unity's Android Java bridge. There is no Java side: the plug-ins' wrappers are no-ops,
// so the stand-in keeps each proxy as it is made (the plug-in would get it through the wrapper's
// set-callback call) and Play calls it as the plug-in's Java side would. Every permission counts as
// granted, as in the Unity editor; each check is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// A Java object as a callback passes it: its class and what it was made with.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public readonly string className;
        public readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaProxy
    {
        private static readonly List<AndroidJavaProxy> made = new List<AndroidJavaProxy>();

        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
            lock (made)
            {
                made.Add(this);
            }
        }

        /// <summary>
        /// The Java side's call: the proxy's public method of that name whose parameters take the
        /// arguments (Java's boxed int, long, byte, boolean, String or object, null for an object).
        /// </summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            MethodInfo method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == methodName
                && m.GetParameters().Length == args.Length
                && m.GetParameters().Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok));
            if (method == null)
            {
                throw new MissingMethodException(javaInterface, methodName);
            }
            try
            {
                return method.Invoke(this, args) as AndroidJavaObject;
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// The plug-in's callback: the latest proxy made for the Java interface gets the call.
        /// </summary>
        public static AndroidJavaObject Play(string javaInterface, string methodName, params object[] args)
        {
            AndroidJavaProxy proxy;
            lock (made)
            {
                proxy = made.LastOrDefault(p => p.javaInterface == javaInterface);
            }
            if (proxy == null)
            {
                throw new InvalidOperationException("no proxy for " + javaInterface);
            }
            return proxy.Invoke(methodName, args);
        }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public static bool HasUserAuthorizedPermission(string permission)
        {
            Console.WriteLine("Permission " + permission + " granted");
            return true;
        }

        public static void RequestUserPermissions(string[] permissions)
        {
        }
    }
}
