// Stand-in for Zenject's contexts and installers: a SceneContext (a MonoBehaviour) runs its MonoInstallers into its
// container, then injects into the behaviours of its scene (active or not) that no context has injected yet;
// ProjectContext is the root.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        internal void InstallInto(DiContainer container)
        {
            Container = container;
            container.Inject(this);
            InstallBindings();
        }

        public virtual void InstallBindings() { }
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }

    public abstract class Factory<TValue>
    {
    }

    public abstract class Context : MonoBehaviour
    {
        static readonly ConditionalWeakTable<object, object> injectedObjects = new ConditionalWeakTable<object, object>();

        [SerializeField] List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();

        public List<MonoInstaller> Installers { get { return _monoInstallers; } }
        public DiContainer Container { get; private set; }
        public bool HasInstalled { get; private set; }

        protected void Install(DiContainer container)
        {
            Container = container;
            HasInstalled = true;
            foreach (MonoInstaller installer in _monoInstallers)
                if (installer != null) installer.InstallInto(container);
        }

        // Injects each given behaviour once: a behaviour already injected by another context keeps what it has.
        protected void InjectOnce(IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb == null || mb is MonoInstaller || mb is Context || injectedObjects.TryGetValue(mb, out _)) continue;
                injectedObjects.Add(mb, null);
                try { Container.Inject(mb); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ProjectContext : Context
    {
        static ProjectContext instance;

        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("ProjectContext");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<ProjectContext>();
                    instance.Install(new DiContainer());
                }
                return instance;
            }
        }
    }

    // Runs in Awake unless autoRun is off (then call Run after setting Installers). Its container's parent is the
    // container of the newest other live SceneContext (an additively loaded scene sees the main one's bindings),
    // else the ProjectContext's.
    public class SceneContext : Context
    {
        static readonly List<SceneContext> live = new List<SceneContext>();

        [SerializeField] bool _autoRun = true;

        public bool autoRun { get { return _autoRun; } set { _autoRun = value; } }

        void Awake()
        {
            if (_autoRun) Run();
        }

        public void Run()
        {
            if (HasInstalled) return;
            live.RemoveAll(c => c == null);
            DiContainer parent = live.Count > 0 ? live[live.Count - 1].Container : ProjectContext.Instance.Container;
            live.Add(this);
            Install(new DiContainer(parent));
            InjectOnce(gameObject.GetComponentsInChildren<MonoBehaviour>(true));
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                InjectOnce(root.GetComponentsInChildren<MonoBehaviour>(true));
        }

        void OnDestroy()
        {
            live.Remove(this);
        }
    }
}
