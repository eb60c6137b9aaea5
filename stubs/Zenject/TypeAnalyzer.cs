// Stand-in for Zenject.Internal's reflection helpers: finds the [Inject] members and the constructor of a type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject.Internal
{
    public static class TypeAnalyzer
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The type and its base classes, base first.
        public static IEnumerable<Type> Hierarchy(Type type)
        {
            List<Type> types = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
            return types;
        }

        public static IEnumerable<FieldInfo> InjectFields(Type declaring)
        {
            return declaring.GetFields(Declared).Where(f => f.IsDefined(typeof(InjectAttribute), false));
        }

        public static IEnumerable<PropertyInfo> InjectProperties(Type declaring)
        {
            return declaring.GetProperties(Declared).Where(p => p.IsDefined(typeof(InjectAttribute), false));
        }

        public static IEnumerable<MethodInfo> InjectMethods(Type declaring)
        {
            return declaring.GetMethods(Declared).Where(m => m.IsDefined(typeof(InjectAttribute), false));
        }

        // The [Inject] constructor, else the parameterless one, else the public one with the fewest parameters.
        public static ConstructorInfo ChooseConstructor(Type concrete)
        {
            ConstructorInfo[] ctors = concrete.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? ctors.Where(c => c.IsPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                ?? ctors.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
        }

        // Sets a property, also one with a private setter or an auto-property with only a getter.
        public static void SetProperty(PropertyInfo property, object target, object value)
        {
            MethodInfo setter = property.GetSetMethod(true);
            if (setter != null) { setter.Invoke(target, new[] { value }); return; }
            FieldInfo backing = property.DeclaringType.GetField("<" + property.Name + ">k__BackingField", Declared);
            if (backing == null) throw new ZenjectException("Can't inject into '" + property.Name + "': it has no setter.");
            backing.SetValue(target, value);
        }
    }
}
