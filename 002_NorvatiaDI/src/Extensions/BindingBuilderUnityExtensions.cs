using System;
using UnityEngine;

namespace Norvatia.DI.Extensions
{
    public static class BindingBuilderUnityExtensions
    {
        /// <summary>
        /// Get an object of the specified type from the scene.
        /// Note that the initialization during the injection is skipped.
        /// Note that the instance returned is not tied to the DI context, so this object will not be injected.
        /// </summary>
        /// <param name="builder">Your binding builder</param>
        /// <param name="useDiLifecycle">If the instance should be disposed with the DI context</param>
        /// <typeparam name="T">The type of the object to be resolved from the scene</typeparam>
        /// <returns>The modified binding builder</returns>
        public static BindingBuilder<T> FromScene<T>(this BindingBuilder<T> builder, bool useDiLifecycle = true) where T : Component
        {
            // Returns null if no such component exists, including inactive ones, which makes
            // initialization fail with NullDependencyException.
            return builder.FromMethod(_ => UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include),
                Type.EmptyTypes, useDiLifecycle);
        }
        
        /// <summary>
        /// Get an object of the specified type from the resources.
        /// Note that the initialization during the injection is skipped.
        /// Note that the instance returned is not tied to the DI context, so this object will not be injected.
        /// </summary>
        /// <param name="builder">Your binding builder</param>
        /// <param name="path">The path to the resource</param>
        /// <param name="useDiLifecycle">If the instance should be disposed with the DI context</param>
        /// <typeparam name="T">The type of the object to be resolved from the resources</typeparam>
        /// <returns>The modified binding builder</returns>
        public static BindingBuilder<T> FromResources<T>(this BindingBuilder<T> builder, string path, bool useDiLifecycle = true) where T : UnityEngine.Object
        {
            // Also returns null for a missing path or a type mismatch, which fails the binding the
            // same way.
            return builder.FromMethod(_ => Resources.Load<T>(path), Type.EmptyTypes, useDiLifecycle);
        }
    }
}
