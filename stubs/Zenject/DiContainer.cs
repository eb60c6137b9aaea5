// Stand-in for Zenject's DiContainer and binding syntax: real bindings (To, AsSingle, AsTransient, FromInstance,
// BindInstance) resolved by type, with field, property, method and constructor injection of [Inject] members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Zenject.Internal;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    public class DiContainer
    {
        readonly DiContainer parent;
        readonly Dictionary<Type, List<BindInfo>> bindings = new Dictionary<Type, List<BindInfo>>();
        readonly HashSet<object> injected = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public DiContainer() : this(null) { }

        public DiContainer(DiContainer parentContainer)
        {
            parent = parentContainer;
            BindInstance(this);
        }

        public ConcreteBinderGeneric<TContract> Bind<TContract>()
        {
            BindInfo info = new BindInfo(typeof(TContract));
            if (!bindings.TryGetValue(typeof(TContract), out List<BindInfo> list)) bindings[typeof(TContract)] = list = new List<BindInfo>();
            list.Add(info);
            return new ConcreteBinderGeneric<TContract>(info);
        }

        public ScopeBinder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        // The newest binding of the contract in this container, else in its parents; provided by the container that holds it.
        bool TryResolve(Type contract, out object value)
        {
            for (DiContainer c = this; c != null; c = c.parent)
            {
                if (c.bindings.TryGetValue(contract, out List<BindInfo> list))
                {
                    // Taking the last binding means a contract bound twice in one container
                    // resolves to the newer binding. Zenject instead throws when a single value is
                    // asked for and more than one binding matches.
                    value = list[list.Count - 1].Provide(c);
                    return true;
                }
            }
            value = null;
            return false;
        }

        // Creates an instance of a plain class, filling its constructor parameters and [Inject] members.
        internal object Instantiate(Type concrete)
        {
            if (typeof(Component).IsAssignableFrom(concrete))
                throw new ZenjectException("'" + concrete.Name + "' is a component: it can't be created with new.");
            ConstructorInfo ctor = TypeAnalyzer.ChooseConstructor(concrete);
            object instance = ctor == null ? Activator.CreateInstance(concrete) : ctor.Invoke(ResolveParameters(ctor, concrete));
            Inject(instance);
            return instance;
        }

        // Fills the [Inject] fields and properties of the object, then calls its [Inject] methods (base classes first).
        public void Inject(object injectable)
        {
            if (injectable == null || !injected.Add(injectable)) return;
            foreach (Type t in TypeAnalyzer.Hierarchy(injectable.GetType()))
            {
                foreach (FieldInfo f in TypeAnalyzer.InjectFields(t))
                    f.SetValue(injectable, ResolveMember(f.FieldType, t, f.Name));
                foreach (PropertyInfo p in TypeAnalyzer.InjectProperties(t))
                    TypeAnalyzer.SetProperty(p, injectable, ResolveMember(p.PropertyType, t, p.Name));
            }
            foreach (Type t in TypeAnalyzer.Hierarchy(injectable.GetType()))
                foreach (MethodInfo m in TypeAnalyzer.InjectMethods(t))
                    m.Invoke(injectable, ResolveParameters(m, t));
        }

        object[] ResolveParameters(MethodBase method, Type owner)
        {
            return method.GetParameters().Select(p => TryResolve(p.ParameterType, out object value) ? value
                : p.HasDefaultValue ? p.DefaultValue : ResolveMember(p.ParameterType, owner, p.Name)).ToArray();
        }

        object ResolveMember(Type type, Type owner, string member)
        {
            if (TryResolve(type, out object value)) return value;
            throw new ZenjectException("Unable to resolve '" + type.Name + "' for " + owner.Name + "." + member + ": nothing is bound to it.");
        }

    }

    internal enum BindScope { Transient, Single, Instance }

    public class BindInfo
    {
        internal readonly Type Contract;
        internal Type Concrete;
        internal BindScope Scope = BindScope.Transient;
        internal object Instance;
        bool hasSingle;

        internal BindInfo(Type contract) { Contract = Concrete = contract; }

        internal object Provide(DiContainer container)
        {
            if (Scope == BindScope.Instance) { container.Inject(Instance); return Instance; }
            if (Scope == BindScope.Single && hasSingle) return Instance;
            object made = container.Instantiate(Concrete);
            // The singleton lives on this one binding, so two bindings that both use AsSingle with
            // the same concrete type build two objects. In Zenject, AsSingle shares one instance
            // per concrete type across bindings.
            if (Scope == BindScope.Single) { Instance = made; hasSingle = true; }
            return made;
        }
    }

    public class ScopeBinder
    {
        internal readonly BindInfo Info;
        internal ScopeBinder(BindInfo info) { Info = info; }

        public ScopeBinder AsSingle() { if (Info.Scope != BindScope.Instance) Info.Scope = BindScope.Single; return this; }
        public ScopeBinder AsTransient() { if (Info.Scope != BindScope.Instance) Info.Scope = BindScope.Transient; return this; }
    }

    public class FromBinderGeneric<TConcrete> : ScopeBinder
    {
        internal FromBinderGeneric(BindInfo info) : base(info) { }

        public ScopeBinder FromInstance(TConcrete instance)
        {
            Info.Scope = BindScope.Instance;
            Info.Instance = instance;
            return this;
        }
    }

    public class ConcreteBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteBinderGeneric(BindInfo info) : base(info) { }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.Concrete = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(Info);
        }
    }
}
