/*
 * Creates named GameObjects under a given transform and destroys them on Dispose. When the
 * transform is null, they stay at the scene root and are marked DontDestroyOnLoad, so they survive
 * scene loads until disposed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norvatia.DI.Implementation.Services
{
    internal class MonoContainer : IMonoContainer, System.IDisposable
    {
        private readonly Transform _transform;
        private readonly List<GameObject> _containers = new();

        public MonoContainer(Transform transform)
        {
            _transform = transform;
        }

        public void Dispose()
        {
            foreach (GameObject container in _containers)
            {
                // Unity waits until the end of the current frame to carry out Destroy.
                Object.Destroy(container);
            }
        }

        public GameObject CreateContainer(string name)
        {
            GameObject container = new(name);
            container.transform.SetParent(_transform);

            if (_transform == null)
            {
                Object.DontDestroyOnLoad(container);
            }

            _containers.Add(container);

            return container;
        }
    }
}
