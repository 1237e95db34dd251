/*
 * Factory contract with matching synchronous and UniTask-based creation methods.
 */
using Cysharp.Threading.Tasks;

namespace Norvatia.DI.Factories {
    public interface IFactory<T> {
        T CreateSync();
        UniTask<T> CreateAsync();
    }
}
