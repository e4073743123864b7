// Stand-in for MvvmCross 4 (no registry serves it): the IoC container (static Mvx) and trace output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, Func<object>> Resolvers = new Dictionary<Type, Func<object>>();

        public static bool CanResolve<T>() where T : class
        {
            return CanResolve(typeof(T));
        }

        public static bool CanResolve(Type type)
        {
            lock (Sync)
            {
                return Resolvers.ContainsKey(type);
            }
        }

        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            Func<object> resolver;
            lock (Sync)
            {
                if (!Resolvers.TryGetValue(type, out resolver))
                {
                    throw new InvalidOperationException("Nothing is registered for " + type.FullName);
                }
            }
            return resolver();
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Register(typeof(TInterface), () => instance);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => IocConstruct<TType>());
        }

        public static T IocConstruct<T>() where T : class
        {
            return (T)IocConstruct(typeof(T));
        }

        // Constructor injection: the public constructor with the most parameters that can all be resolved.
        public static object IocConstruct(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
            {
                throw new InvalidOperationException("No public constructor of " + type.FullName + " has parameters that can all be resolved");
            }
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        public static void Trace(string format, params object[] args)
        {
            MvvmCross.Platform.Platform.MvxTrace.Trace(format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            MvvmCross.Platform.Platform.MvxTrace.Warning(format, args);
        }

        public static void Error(string format, params object[] args)
        {
            MvvmCross.Platform.Platform.MvxTrace.Error(format, args);
        }

        private static void Register(Type type, Func<object> resolver)
        {
            lock (Sync)
            {
                Resolvers[type] = resolver;
            }
        }
    }
}

namespace MvvmCross.Platform.Platform
{
    public static class MvxTrace
    {
        public static void Trace(string format, params object[] args)
        {
            Write("Diagnostic", format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        // A message without arguments is written as it is: it may hold braces (exception texts).
        private static void Write(string level, string format, object[] args)
        {
            Console.WriteLine("mvx:" + level + ": " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
        }
    }
}
