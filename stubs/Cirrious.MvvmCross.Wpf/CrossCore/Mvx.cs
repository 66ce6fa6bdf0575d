// Stand-in for the MvvmCross 3 library (Cirrious.CrossCore), which no package registry here serves:
// only the members that ControlSoftware calls.
using System;
using System.Collections.Generic;

namespace Cirrious.CrossCore
{
    /// <summary>
    /// The IoC container: each interface is served by one singleton or by one factory.
    /// </summary>
    public static class Mvx
    {
        private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            Factories[typeof(TInterface)] = () => instance;
        }

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Factories[typeof(TInterface)] = () => constructor();
        }

        public static TInterface Resolve<TInterface>() where TInterface : class
        {
            Func<object> factory;
            if (!Factories.TryGetValue(typeof(TInterface), out factory))
            {
                throw new InvalidOperationException(String.Format("No implementation registered for {0}", typeof(TInterface).Name));
            }
            return (TInterface)factory();
        }
    }
}
