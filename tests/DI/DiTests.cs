/*
 * Exercises the Norvatia dependency injection library: bindings and their options, field and
 * method injection, fallbacks between installers, scene and resource providers, factories and
 * pools, error reporting during initialization, and MonoInstaller lifetime. The small types at the
 * top are the test subjects: services with interfaces, constructor and attribute injection, a
 * dependency cycle, a slow async inject method and a throwing one. TestInstaller takes its
 * bindings as a delegate and makes the installer's protected binding methods public, so each test
 * can build a container inline. Build waits for InitializeAsync through Engine and returns the
 * container, and Log captures console output so tests can check messages the library logs instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using Norvatia.DI.Exceptions;
using Norvatia.DI.Extensions;
using Norvatia.DI.Factories;
using Norvatia.DI.Installers;
using Norvatia.DI.Pooling;
using R3;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests.DI
{
    public interface IService { }
    public interface IOther { }
    public class Service : IService, IOther { }
    public class Consumer { public readonly Service Service; public Consumer(Service service) => Service = service; }
    /// <summary>
    /// Dispose sets a flag, so tests can see when the container or a pool disposes an object it
    /// owns.
    /// </summary>
    public class Tracked : IDisposable { public bool Disposed; public void Dispose() => Disposed = true; }

    /// <summary>
    /// This private injected field sits on a base class and is checked to be filled when the
    /// derived type is injected.
    /// </summary>
    public class BaseInjected { [Inject] private Service _baseService; public Service BaseService => _baseService; }

    /// <summary>
    /// Each of its three injection paths appends to Order, so a test can check their sequence: the
    /// sync inject method, IExplicitlyInjectable.Inject, and the async inject method.
    /// </summary>
    public class Injected : BaseInjected, IExplicitlyInjectable
    {
        [Inject] public Service Field;
        public Tracked FromMethod;
        public readonly List<string> Order = new();
        [Inject] private void Sync(Tracked tracked) { FromMethod = tracked; Order.Add("sync"); }
        public void Inject(IDependencyContainer container) => Order.Add("explicit");
        /// <summary>
        /// Having an async inject method means the type needs async injection, so InjectSync
        /// rejects it.
        /// </summary>
        [Inject] private async UniTask Later() { await UniTask.Yield(); Order.Add("async"); }
    }

    /// <summary>
    /// The type has only an injected field, so sync injection and CreateSync can fill it.
    /// </summary>
    public class SyncOnly { [Inject] public Service Service; }

    /// <summary>
    /// Counts pool callbacks: OnGet on each Get and OnRelease on each Release.
    /// </summary>
    public class Poolable : Tracked, IPoolable
    {
        [Inject] public Service Service;
        public int Gets, Releases;
        public void OnGet() => Gets++;
        public void OnRelease() => Releases++;
    }

    /// <summary>
    /// CycleA and CycleB need each other through their constructors, and NeedsA depends on that
    /// cycle, so none of the three can be built.
    /// </summary>
    public class NeedsA { public NeedsA(CycleA a) { } }
    public class CycleA { public CycleA(CycleB b) { } }
    public class CycleB { public CycleB(CycleA a) { } }
    /// <summary>
    /// The five-second wait outlasts the one-second timeout on its binding, and it keeps the slow
    /// installer's build running long enough to destroy it midway.
    /// </summary>
    public class Slow { [Inject] private async UniTask Wait() => await UniTask.Delay(TimeSpan.FromSeconds(5)); }
    /// <summary>
    /// The inject method throws, so the failure shows up in the log and in the error stream with
    /// Failing in the binding name.
    /// </summary>
    public class Failing { [Inject] private void Fail() => throw new InvalidOperationException("boom"); }

    /// <summary>
    /// A test places this component in the scene and binds it with FromScene; its field shows that
    /// injection reached an object the container did not create.
    /// </summary>
    public class SceneView : MonoBehaviour { [Inject] public Service Service; }
    /// <summary>
    /// FromResources loads this from a json resource, and the test reads Value back as 7.
    /// </summary>
    public class TestConfig : ScriptableObject { public int Value; }

    public class TestInstaller : Installer
    {
        private readonly Action<TestInstaller> _install;
        public TestInstaller(Action<TestInstaller> install) => _install = install;
        /// <summary>
        /// The delegate runs inside Install, so the bindings are declared when InitializeAsync runs
        /// it.
        /// </summary>
        protected override void Install() => _install(this);
        /// <summary>
        /// These new members hide the protected base methods with public ones that forward to them,
        /// so tests can bind from outside the installer.
        /// </summary>
        public new BindingBuilder<T> Bind<T>() where T : class => base.Bind<T>();
        public new void BindFactory<T>() where T : class => base.BindFactory<T>();
        public new void BindFactoryAndPool<T>() where T : class => base.BindFactoryAndPool<T>();
        public new void SubInstall(IInstaller installer) => base.SubInstall(installer);
        public new void AddFallback(IInstaller installer) => base.AddFallback(installer);
    }

    public class TestMonoInstaller : MonoInstaller
    {
        [Inject] public Service Service;
        public bool Ran;
        protected override void Install() { Bind<Service>(); Bind<Tracked>(); }
        /// <summary>
        /// Ran is set before the cancellation check, so it becomes true even when the token is
        /// already cancelled and the method then throws.
        /// </summary>
        protected override UniTask OnInitializedAsync(CancellationToken ct) { Ran = true; ct.ThrowIfCancellationRequested(); return UniTask.CompletedTask; }
    }

    public class SlowMonoInstaller : TestMonoInstaller
    {
        /// <summary>
        /// Adding Slow makes the build take seconds, which leaves time to destroy the object
        /// mid-build.
        /// </summary>
        protected override void Install() { base.Install(); Bind<Slow>(); }
    }

    [Collection("Engine")]
    public class DiTests
    {
        public DiTests() => Engine.Reset();

        private static IDependencyContainer Build(Action<TestInstaller> install, out TestInstaller installer)
        {
            installer = new TestInstaller(install);
            // Blocks until the container is built.
            Engine.Wait(installer.InitializeAsync());
            return installer.DependencyContainer;
        }

        private static IDependencyContainer Build(Action<TestInstaller> install) => Build(install, out _);

        private static string Log(Action run)
        {
            TextWriter old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            // Console output is redirected only for the run and restored in finally even if run
            // throws, so captured output never leaks into later tests.
            try { run(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void BindAndResolve()
        {
            var instance = new Service();
            IDependencyContainer c = Build(i =>
            {
                // The instance is bound to itself and its interfaces, then IOther is removed,
                // which leaves Service and IService.
                i.Bind<Service>().FromInstance(instance, true).ToInterfaces().NotTo<IOther>();
                i.Bind<Consumer>();
                i.Bind<Tracked>().FromMethod(() => new Tracked(), true);
                // The result is TrueTrue only if Service and IService resolve to the same instance
                // and Consumer got that same one.
                i.Bind<string>().FromMethod<Service, Tracked, Consumer, IService>((s, t, co, si) => $"{s == si}{co.Service == s}", true);
            });
            Assert.Same(instance, c.Get<IService>());
            Assert.Same(instance, c.Get<Consumer>().Service);
            // Consumer was bound with no provider, yet it resolves to one shared instance built
            // with the bound Service.
            Assert.Same(c.Get<Consumer>(), c.Get<Consumer>());
            Assert.Equal("TrueTrue", c.Get<string>());
            // A type removed from a binding is absent, so TryGet returns false and Get throws
            // MissingDependencyException.
            Assert.False(c.TryGet(out IOther _));
            Assert.Throws<MissingDependencyException>(() => c.Get<IOther>());
            // Binding a null instance makes Build throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Build(i => i.Bind<Service>().FromInstance<Service>(null, true)));
        }

        [Fact]
        public void NotToSelfAndNotToAllRemoveTypes()
        {
            IDependencyContainer c = Build(i =>
            {
                // NotToSelf keeps only the interface, and NotToAll leaves Tracked reachable by no
                // type at all.
                i.Bind<Service>().To<IService>().NotToSelf();
                i.Bind<Tracked>().NotToAll();
            });
            Assert.NotNull(c.Get<IService>());
            Assert.False(c.TryGet(out Service _));
            Assert.False(c.TryGet(out Tracked _));
        }

        [Fact]
        public void InjectionFillsFieldsAndRunsMethodsInOrder()
        {
            IDependencyContainer c = Build(i => { i.Bind<Service>(); i.Bind<Tracked>(); i.Bind<Injected>(); });
            var injected = c.Get<Injected>();
            Assert.Same(c.Get<Service>(), injected.Field);
            Assert.Same(c.Get<Service>(), injected.BaseService);
            Assert.Same(c.Get<Tracked>(), injected.FromMethod);
            // The sync inject method runs first, then the explicit Inject, then the async inject
            // method.
            Assert.Equal(new[] { "sync", "explicit", "async" }, injected.Order);

            // InjectSync throws MissingAsyncInjectionException for a type with an async inject
            // method, while a type with only fields is filled.
            Assert.Throws<MissingAsyncInjectionException>(() => c.InjectSync(new Injected()));
            var sync = new SyncOnly();
            c.InjectSync(sync);
            Assert.Same(c.Get<Service>(), sync.Service);
            Assert.Same(c.Get<Service>(), c.CreateSync<SyncOnly>().Service);
            // CreateAsync runs all three injection steps on a new instance, so Order has three
            // entries.
            Assert.Equal(3, Engine.Wait(c.CreateAsync<Injected>()).Order.Count);
        }

        [Fact]
        public void FallbackProvidesWhatSubInstallerAndSceneInstallerLack()
        {
            var sub = new TestInstaller(i => i.Bind<Tracked>());
            IDependencyContainer root = Build(i => { i.Bind<Service>(); i.SubInstall(sub); });
            // The sub-installer's bindings land in the root container, yet the sub-installer
            // itself is never initialized.
            Assert.NotNull(root.Get<Tracked>());
            Assert.False(sub.Initialized);

            var rootInstaller = new TestInstaller(i => i.Bind<Service>());
            var made = 0;
            // made counts the Tracked instances the method creates; it must stay 1 even though
            // InitializeAsync is called twice.
            var scene = new TestInstaller(i => { i.AddFallback(rootInstaller); i.Bind<Consumer>(); i.Bind<Tracked>().FromMethod(() => { made++; return new Tracked(); }, true); });
            UniTask sceneInit = scene.InitializeAsync();
            Engine.Run(0.1f);
            // The scene waits for its fallback, which is not initialized yet, so after a short run
            // the scene is still not Initialized.
            Assert.False(scene.Initialized);
            // A second call while the first waits for its fallback builds no second container.
            Assert.Contains("Double installer initialization", Log(() => Engine.Wait(scene.InitializeAsync())));
            // Initializing the fallback lets the scene finish. The scene's Consumer gets the
            // fallback's Service because the scene binds no Service of its own.
            Engine.Wait(rootInstaller.InitializeAsync());
            Engine.Wait(sceneInit);
            Assert.Equal(1, made);
            Assert.Same(rootInstaller.DependencyContainer.Get<Service>(), scene.DependencyContainer.Get<Consumer>().Service);

            // Two fallbacks offering one type: the first keeps it.
            IDependencyContainer level = Build(i => { i.AddFallback(rootInstaller); i.AddFallback(scene); });
            Assert.Same(rootInstaller.DependencyContainer.Get<Service>(), level.Get<Consumer>().Service);
        }

        [Fact]
        public void FromSceneAndFromResources()
        {
            var view = Engine.Create<SceneView>("View");
            // A unique temp folder holds Config.json, and the engine's resources point there, so
            // FromResources("Config") reads it.
            string dir = Path.Combine(Path.GetTempPath(), "di-res-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Config.json"), "{\"Value\": 7}");
            Engine.ResourcesPath = dir;
            IDependencyContainer c = Build(i =>
            {
                i.Bind<Service>();
                // FromScene binds the existing view, which is then injected like an object the
                // container created.
                i.Bind<SceneView>().FromScene();
                i.Bind<TestConfig>().FromResources("Config");
            });
            Assert.Same(view, c.Get<SceneView>());
            Assert.Same(c.Get<Service>(), view.Service);
            Assert.Equal(7, c.Get<TestConfig>().Value);
        }

        [Fact]
        public void FactoriesAndPools()
        {
            // The installer is kept so the test can dispose it at the end.
            IDependencyContainer c = Build(i => { i.Bind<Service>(); i.BindFactory<SyncOnly>(); i.BindFactoryAndPool<Poolable>(); }, out TestInstaller installer);
            SyncOnly made = c.Get<IFactory<SyncOnly>>().CreateSync();
            Assert.Same(c.Get<Service>(), made.Service);
            // The factory makes a new object on every CreateSync.
            Assert.NotSame(made, c.Get<IFactory<SyncOnly>>().CreateSync());

            var gotten = new List<Poolable>();
            // WithCallbacks adds an action run on each Get; here it collects every object handed
            // out.
            IPool<Poolable> pool = c.Get<IPool<Poolable>>().WithCallbacks(p => gotten.Add(p));
            Poolable first = pool.Get();
            Assert.Same(c.Get<Service>(), first.Service);
            pool.Release(first);
            // The released object is handed out again, so one Poolable sees two gets and one
            // release, and the callback runs twice.
            Assert.Same(first, pool.Get());
            Assert.Equal((2, 1), (first.Gets, first.Releases));
            Assert.Equal(2, gotten.Count);
            // An object back in the pool is disposed when its installer is disposed.
            pool.Release(first);
            installer.Dispose();
            Assert.True(first.Disposed);
        }

        [Fact]
        public void DependenciesComeFirstAndFailuresAreReported()
        {
            var errors = new List<BindingInitializationError>();
            TestInstaller installer = null;
            // Both error events and log output are captured, because some failures are asserted in
            // one and some in the other.
            string log = Log(() =>
            {
                installer = new TestInstaller(i =>
                {
                    // Consumer is bound before Service and still gets it, so bindings are built
                    // after their dependencies rather than in declaration order.
                    i.Bind<Consumer>();
                    i.Bind<Service>();
                    // A method returning null yields NullDependencyException, Failing throws, the
                    // cycle is logged, and Slow times out after one second.
                    i.Bind<Tracked>().FromMethod(() => null, true);
                    i.Bind<Failing>();
                    i.Bind<NeedsA>();
                    i.Bind<CycleA>();
                    i.Bind<CycleB>();
                    i.Bind<Slow>().WithTimeout(TimeSpan.FromSeconds(1));
                });
                installer.OnInitializationError.Subscribe(errors.Add);
                Engine.Wait(installer.InitializeAsync());
            });
            // The installer still finishes despite all of these failures.
            Assert.True(installer.Initialized);
            Assert.Same(installer.DependencyContainer.Get<Service>(), installer.DependencyContainer.Get<Consumer>().Service);
            Assert.Contains(errors, e => e.Exception is NullDependencyException);
            Assert.Contains(errors, e => e.BindingDisplayName.Contains(nameof(Failing)));
            Assert.Contains(errors, e => e.Exception is TimeoutException);
            Assert.Contains("Found a cycle", log);
            Assert.Contains("boom", log);
            // NeedsA depends on the cycle, so it is never registered.
            Assert.False(installer.DependencyContainer.TryGet(out NeedsA _));
            // A missing provider is logged and the bindings after it are still built in order.
            IDependencyContainer rest = null;
            // Tracked's method needs IOther, which nothing provides, and the log names that type.
            Assert.Matches("Missing provider for dependency: .*IOther", Log(() => rest = Build(i => { i.Bind<Tracked>().FromMethod<IOther>(_ => new Tracked(), true); i.Bind<Consumer>(); i.Bind<Service>(); })));
            Assert.Same(rest.Get<Service>(), rest.Get<Consumer>().Service);
        }

        [Fact]
        public void MonoInstallerStartsAndDisposesWithItsObject()
        {
            var installer = Engine.Create<TestMonoInstaller>("Installer");
            // Turns on initialize-on-start through its private field, so the installer builds its
            // container when the engine starts the component.
            typeof(MonoInstaller).GetField("_initializeOnStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(installer, true);
            Assert.True(Engine.RunUntil(() => installer.Ran));
            Assert.Same(installer.DependencyContainer.Get<Service>(), installer.Service);
            Tracked tracked = installer.DependencyContainer.Get<Tracked>();
            // Destroying the object disposes its container one frame later, and with it the
            // Tracked the container made.
            UnityEngine.Object.Destroy(installer.gameObject);
            Engine.Frame();
            Assert.True(tracked.Disposed);

            // Destroyed while its container is still being built: the cancellation is quiet.
            var slow = Engine.Create<SlowMonoInstaller>("Slow");
            typeof(MonoInstaller).GetField("_initializeOnStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(slow, true);
            string log = Log(() =>
            {
                // One frame starts initialization, destroying the object cancels it, and waiting
                // up to 10 for Ran shows OnInitializedAsync is still called afterwards.
                Engine.Frame();
                UnityEngine.Object.Destroy(slow.gameObject);
                Assert.True(Engine.RunUntil(() => slow.Ran, 10));
            });
            // The cancelled build logs no failure.
            Assert.DoesNotContain("initialization failed", log);
        }
    }
}
