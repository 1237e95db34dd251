/*
 * Internal service contract that creates a named GameObject to serve as a container.
 */
using UnityEngine;

namespace Norvatia.DI.Implementation.Services {
    internal interface IMonoContainer {
        GameObject CreateContainer(string name);
    }
}
