// Stand-in for the small Unity namespaces: UnityEngine.Pool (ObjectPool), UnityEngine.Scripting (Preserve),
// UnityEngine.Serialization (only imported), UnityEngine.Rendering (SortingGroup), UnityEngine.Video (VideoPlayer).
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Stack<T> _inactive = new();
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc; _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy; _maxSize = maxSize;
        }

        public T Get()
        {
            var item = _inactive.Count > 0 ? _inactive.Pop() : _create();
            _onGet?.Invoke(item);
            return item;
        }

        /// <summary>
        /// collectionCheck is ignored, so releasing the same element twice pushes it twice, unlike
        /// Unity, which throws on a double release while the check is on.
        /// </summary>
        public void Release(T element)
        {
            _onRelease?.Invoke(element);
            if (_inactive.Count < _maxSize) _inactive.Push(element);
            else _onDestroy?.Invoke(element);
        }

        public void Clear()
        {
            while (_inactive.Count > 0) _onDestroy?.Invoke(_inactive.Pop());
        }

        public void Dispose() => Clear();
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
    // The game only imports this namespace; an internal holder keeps it in existence.
    internal sealed class FormerlySerializedAsAttribute : Attribute { }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
    }
}

namespace UnityEngine.Video
{
    // Prepares at once; plays for one simulated second, sending frameReady each frame while asked to.
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event FrameReadyEventHandler frameReady;
        private float _played;
        private long _frame;

        public RenderTexture targetTexture { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public void Prepare() => isPrepared = true;
        public void Play() { isPrepared = isPlaying = true; _played = 0; }

        private void Update()
        {
            if (!isPlaying) return;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, _frame);
            _frame++;
            _played += Time.deltaTime;
            if (_played >= 1f) isPlaying = false;
        }
    }
}
