// Part of the Visual Studio stand-in: presents a plain class as a Visual Studio interface
// (EnvDTE, command bars, shell services). A call on the interface goes to the class's public
// member of the same name; what it returns is presented as the interface the caller expects.
using System;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;

namespace VisualStudio
{
    internal static class Duck
    {
        private static readonly ProxyGenerator _generator = new ProxyGenerator();

        public static T As<T>(object target, params Type[] moreInterfaces)
        {
            return (T)As(typeof(T), target, moreInterfaces);
        }

        public static object As(Type type, object target, params Type[] moreInterfaces)
        {
            return _generator.CreateInterfaceProxyWithoutTarget(type, moreInterfaces, new DuckInterceptor(target));
        }

        /// <summary>The plain object behind an interface that Duck made.</summary>
        public static object TargetOf(object proxy)
        {
            return ((DuckInterceptor)((IProxyTargetAccessor)proxy).GetInterceptors()[0]).Target;
        }

        private class DuckInterceptor : IInterceptor
        {
            private readonly object _target;

            public DuckInterceptor(object target)
            {
                _target = target;
            }

            public object Target
            {
                get { return _target; }
            }

            public void Intercept(IInvocation invocation)
            {
                MethodInfo wanted = invocation.Method;
                MethodInfo method = FindMethod(wanted);
                object[] arguments = invocation.Arguments;
                object result = method.Invoke(_target, arguments);

                for (int i = 0; i < arguments.Length; i++)
                    invocation.SetArgumentValue(i, arguments[i]);
                invocation.ReturnValue = Present(result, wanted.ReturnType);
            }

            private MethodInfo FindMethod(MethodInfo wanted)
            {
                int parameterCount = wanted.GetParameters().Length;
                MethodInfo method = _target.GetType().GetMethods()
                    .FirstOrDefault(candidate => candidate.Name == wanted.Name && candidate.GetParameters().Length == parameterCount);
                if (method == null)
                    throw new NotImplementedException(string.Format("The Visual Studio stand-in has no {0}.{1}", wanted.DeclaringType.Name, wanted.Name));
                return method;
            }

            private static object Present(object result, Type wantedType)
            {
                if (result == null || wantedType.IsInstanceOfType(result))
                    return result;
                return As(wantedType, result);
            }
        }
    }
}
