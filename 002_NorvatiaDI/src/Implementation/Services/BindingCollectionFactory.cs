/*
 * Turns an installer tree into the flat list of bindings the container is built from. Binding
 * settings are gathered depth-first, sub-installers before their parent, and numbered in that
 * order; when several entries provide one type, the lowest-numbered entry keeps it. A binding for
 * IDependencyContainer that returns the container being built is added unless one already exists.
 * Fallback installers then fill in only the types still unprovided, using instances their own
 * containers already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvatia.DI.Extensions;
using Norvatia.DI.Implementation.Graph;
using Norvatia.DI.Implementation.Models;
using Norvatia.DI.Implementation.Utility;
using Norvatia.DI.Installers;
using Norvatia.Logging;

namespace Norvatia.DI.Implementation.Services
{
    internal class BindingCollectionFactory
    {
        private readonly IComparer<Models.Binding> _bindingPriorityComparer = new BindingPriorityComparer();
        
        public IReadOnlyCollection<Models.Binding> Create(InstallSettings installSettings, DependencyContainer dependencyContainer)
        {
            // The gathered sequence is lazy: each sub-installer's GetInstallSettings runs only
            // when CreateFromBindingSettings enumerates it.
            var bindingSettings = GetBindingSettingsRecursively(installSettings);
            var bindings = CreateFromBindingSettings(bindingSettings).ToList();
            
            // Runs after the settings bindings so its BindOrder continues their numbering and an
            // explicit IDependencyContainer binding takes precedence.
            AddDefaultBindings(bindings, dependencyContainer);
            
            var fallbackInstallers = GetFallbackInstallersRecursively(installSettings);
            var fallbackBindings = CreateFromFallbackInstallers(fallbackInstallers, bindings);
            return bindings.Concat(fallbackBindings).ToList();
        }

        private static void AddDefaultBindings(ICollection<Models.Binding> bindings, DependencyContainer dependencyContainer)
        {
            // Only the types a binding finally won count here, since CreateFromBindingSettings
            // fills ProvidedTypes from its winner map.
            var hasDependencyContainerBinding = bindings.Any(binding => binding.ProvidedTypes.Contains(typeof(IDependencyContainer)));
            if (hasDependencyContainerBinding)
            {
                return;
            }
            
            // With n settings bindings numbered 1..n this one gets n+1; it requires nothing and is
            // not marked as owned by this context, since it hands back the container passed in.
            bindings.Add(new Models.Binding
            {
                InstanceType = typeof(IDependencyContainer),
                DisplayName = nameof(IDependencyContainer),
                BindOrder = bindings.Count + 1,
                InstanceProvider = _ => dependencyContainer,
                RequiredTypes = Array.Empty<Type>(),
                ProvidedTypes = new[] { typeof(IDependencyContainer) },
                LifecycleOwnedByThisContext = false,
                InitializationTimeout = TimeSpan.Zero,
            });
        }

        private IEnumerable<IInstaller> GetFallbackInstallersRecursively(InstallSettings installSettings)
        {
            // Sub-installer fallbacks come first, recursively, then this installer's own; that
            // order decides which fallback gets the first chance at a type offered twice.
            var subFallbackInstallers = installSettings.SubInstallers
                .SelectMany(subInstaller => GetFallbackInstallersRecursively(subInstaller.GetInstallSettings()));
            return subFallbackInstallers.Concat(installSettings.FallbackInstallers);
        }

        private IEnumerable<IBindingSettings> GetBindingSettingsRecursively(InstallSettings installSettings)
        {
            // Same depth-first order as the fallbacks, so a sub-installer's bindings get lower
            // BindOrder values than its parent's and win shared types.
            var subBindingSettings = installSettings.SubInstallers
                .SelectMany(subInstaller => GetBindingSettingsRecursively(subInstaller.GetInstallSettings()));
            return subBindingSettings.Concat(installSettings.Bindings);
        }

        /// <summary>
        /// Creates a binding collection from binding settings with dependency resolution by type priority.
        /// </summary>
        /// <param name="bindingSettingsEnumerable"> Input binding settings </param>
        /// <returns> Assigned type bindings </returns>
        private IReadOnlyCollection<Models.Binding> CreateFromBindingSettings(IEnumerable<IBindingSettings> bindingSettingsEnumerable)
        {
            // BindOrder starts at 1 and rises by one per settings entry, in enumeration order.
            var bindOrderCounter = 1;
            
            var bindings = new List<Models.Binding>();
            var providedTypeToBindingMap = new Dictionary<Type, Models.Binding>();
            foreach (var bindingSettings in bindingSettingsEnumerable)
            {
                // ProvidedTypes starts empty and is filled only after all entries are read, with
                // just the types this binding won.
                var binding = new Models.Binding
                {
                    InstanceType = bindingSettings.BindingType,
                    DisplayName = bindingSettings.BindingType.Name,
                    BindOrder = bindOrderCounter,
                    RequiredTypes = InjectionUtility.GetInjectionParameterTypes(bindingSettings.BindingType, out _),
                    ProvidedTypes = new List<Type>(),
                    LifecycleOwnedByThisContext = bindingSettings.LifecycleOwnedByThisContext,
                    InitializationTimeout = bindingSettings.InitializationTimeout,
                };

                // A custom provider is used only when both its method and its parameter list are
                // set; otherwise the type's default provider is built.
                if (bindingSettings.ProviderMethod is not null && bindingSettings.ProviderParameters is not null)
                {
                    // Make instance provider from provider settings
                    binding.InstanceProvider = bindingSettings.ProviderMethod;
                    // Required types are injection parameters plus provider parameters, merged
                    // into a set so a type needed by both appears once.
                    binding.RequiredTypes = binding.RequiredTypes.Concat(bindingSettings.ProviderParameters).ToHashSet();
                }
                else
                {
                    // Make default instance provider from binding provided type
                    binding.InstanceProvider = InstanceProviderUtility.CreateDefaultInstanceProvider(bindingSettings.BindingType, out var providerParameterTypes);
                    binding.RequiredTypes = binding.RequiredTypes.Concat(providerParameterTypes).ToHashSet();
                }
                
                foreach (var providedTypeEntry in bindingSettings.ProvidedTypes)
                {
                    // Entries arrive in rising BindOrder, so an existing binding is always an
                    // earlier one. Example: A (order 1) and B (order 2) both provide IFoo;
                    // Compare(B, A) is 2.CompareTo(1) = 1, so A keeps IFoo.
                    if (providedTypeToBindingMap.TryGetValue(providedTypeEntry, out var existingBinding))
                    {
                        var priorityComparisonResult = _bindingPriorityComparer.Compare(binding, existingBinding);
                        if (priorityComparisonResult > 0)
                        {
                            continue;
                        }

                        if (priorityComparisonResult < 0)
                        {
                            providedTypeToBindingMap[providedTypeEntry] = binding;
                            continue;
                        }

                        // Equal priority arises when one entry lists the same provided type twice,
                        // since the comparer returns 0 for the same binding.
                        throw new Exception("No way to resolve priority between two bindings");
                    }
                    else
                    {
                        providedTypeToBindingMap.Add(providedTypeEntry, binding);
                    }
                }

                // A binding is kept in the result even if it wins no provided types.
                bindings.Add(binding);
                
                bindOrderCounter++;
            }

            // Writes each type to its winning binding; the cast works because ProvidedTypes was
            // created as a List.
            foreach (var (type, binding) in providedTypeToBindingMap)
            {
                ((ICollection<Type>)binding.ProvidedTypes).Add(type);
            }

            return bindings;
        }

        /// <summary>
        /// Creates new providers from each type provided by an installer, if that type is not provided by any other <paramref name="existingBindings"/> entry.
        /// </summary>
        /// <param name="fallbackInstallers"> Fallback installers </param>
        /// <param name="existingBindings"> Bindings to check against </param>
        private IReadOnlyCollection<Models.Binding> CreateFromFallbackInstallers(IEnumerable<IInstaller> fallbackInstallers, IReadOnlyCollection<Models.Binding> existingBindings)
        {
            var bindings = new List<Models.Binding>();
            foreach (var fallbackInstaller in fallbackInstallers)
            {
                // Each installer is checked against the existing bindings plus those made by
                // earlier fallbacks, so the first fallback that fetches a type successfully
                // supplies it.
                bindings.AddRange(CreateFromFallbackInstaller(fallbackInstaller, existingBindings.Concat(bindings).ToList()));
            }

            return bindings;
        }

        private IReadOnlyCollection<Models.Binding> CreateFromFallbackInstaller(IInstaller fallbackInstaller, IReadOnlyCollection<Models.Binding> existingBindings)
        {
            // The existing bindings include those of earlier fallbacks, so a type offered twice is added once.
            var existingBindingTypes = existingBindings.SelectMany(binding => binding.ProvidedTypes);
            // Except also removes duplicates, so each type is fetched at most once.
            var providedTypes = fallbackInstaller.DependencyContainer.GetProvidedTypes().Except(existingBindingTypes).ToList();
            
            object[] dependencies;
            try
            {
                // The loop below reads results by the same index as providedTypes, so this relies
                // on Get returning instances in request order.
                dependencies = fallbackInstaller.DependencyContainer.Get(providedTypes);
            }
            catch (Exception exception)
            {
                // One failed fetch drops all of this installer's types; later fallbacks may still
                // provide them because nothing was added.
                Logger.LogError($"Fallback types fetch failed.\n{exception}");
                return Array.Empty<Models.Binding>();
            }
            
            var bindings = new List<Models.Binding>();
            for (var dependencyIndex = 0; dependencyIndex < providedTypes.Count; dependencyIndex++)
            {
                // Declared inside the loop so each provider closure captures its own instance.
                var instance = dependencies[dependencyIndex];
                // The instance already exists, so the binding requires nothing and is not marked
                // as owned by this context.
                var binding = new Models.Binding
                {
                    InstanceType = providedTypes[dependencyIndex],
                    DisplayName = providedTypes[dependencyIndex].Name,
                    RequiredTypes = Type.EmptyTypes,
                    ProvidedTypes = new[] { providedTypes[dependencyIndex] },
                    LifecycleOwnedByThisContext = false,
                    InstanceProvider = _ => instance,
                    InitializationTimeout = TimeSpan.Zero,
                };
                bindings.Add(binding);
            }

            return bindings;
        }
    }
}
