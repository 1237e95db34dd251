// Stands in for Unity's Input System package (UnityEngine.InputSystem and .Controls): devices whose state
// a host or test sets, pressed/released edges per frame (taken at StandIn.Engine.BeforeFrame), and
// InputActions bound to a "<Keyboard>/key" path that fire `performed` when that key goes down.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool _pressed, _downSinceFrame, _upSinceFrame;

        public bool isPressed => _pressed;
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public ButtonControl() { InputState.Buttons.Add(this); }

        // Host: press or release; the edge shows in the next frame.
        public void Press() { if (!_pressed) { _pressed = true; _downSinceFrame = true; } }
        public void Release() { if (_pressed) { _pressed = false; _upSinceFrame = true; } }

        internal void NextFrame()
        {
            wasPressedThisFrame = _downSinceFrame;
            wasReleasedThisFrame = _upSinceFrame;
            _downSinceFrame = _upSinceFrame = false;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
    }

    public class TouchControl
    {
        internal TouchControl(Vector2Control position) { this.position = position; }
        public Vector2Control position { get; }
        public ButtonControl press { get; } = new();
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class Pointer
    {
        public Vector2Control position { get; } = new();

        // Host: move the pointer (screen pixels).
        public void MoveTo(Vector2 screenPosition) => position.value = screenPosition;
    }

    public class Mouse : Pointer
    {
        // A fresh mouse after each Engine.Reset.
        public static Mouse current => InputState.mouse;
        public ButtonControl leftButton { get; } = new();
        public ButtonControl rightButton { get; } = new();
    }

    public class Touchscreen : Pointer
    {
        // Host may set one (new Touchscreen(), then MoveTo and primaryTouch.press); null unless set.
        public static Touchscreen current { get => InputState.touchscreen; set => InputState.touchscreen = value; }
        public TouchControl primaryTouch { get; }
        public Touchscreen() { primaryTouch = new TouchControl(position); }
    }

    public class Keyboard
    {
        readonly Dictionary<string, KeyControl> _keys = new(StringComparer.OrdinalIgnoreCase);

        // A fresh keyboard after each Engine.Reset.
        public static Keyboard current => InputState.keyboard;

        // Host and bindings: a key by its control name, e.g. "escape", "space", "a".
        public KeyControl this[string key] => _keys.TryGetValue(key, out var k) ? k : _keys[key] = new KeyControl();
    }

    public sealed class InputAction : IDisposable
    {
        readonly string _binding;
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null) { _binding = binding; }

        public void Enable() { if (!InputState.Actions.Contains(this)) InputState.Actions.Add(this); }
        public void Dispose() => InputState.Actions.Remove(this);

        internal void Poll()
        {
            var parts = _binding?.Split('/');
            if (parts?.Length == 2 && parts[0] == "<Keyboard>" && Keyboard.current != null
                && Keyboard.current[parts[1]].wasPressedThisFrame)
                performed?.Invoke(new CallbackContext());
        }

        public struct CallbackContext { }
    }

    static class InputState
    {
        internal static readonly List<ButtonControl> Buttons = new();
        internal static readonly List<InputAction> Actions = new();
        internal static Mouse mouse;
        internal static Touchscreen touchscreen;
        internal static Keyboard keyboard;

        static InputState()
        {
            StandIn.Engine.BeforeFrame += NextFrame;
            StandIn.Engine.OnReset += Reset;
            Reset();
        }

        static void Reset()
        {
            Buttons.Clear();
            Actions.Clear();
            mouse = new Mouse();
            keyboard = new Keyboard();
            touchscreen = null;
        }

        static void NextFrame()
        {
            foreach (var b in Buttons.ToArray()) b.NextFrame();
            foreach (var a in Actions.ToArray()) a.Poll();
        }
    }
}
