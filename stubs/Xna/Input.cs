// Stand-in for the XNA Framework 4.0 input (Keyboard, Mouse and their states): keys and the wheel are
// tracked by a message filter of the program's Windows Forms message loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    // Windows virtual-key codes
    public enum Keys
    {
        Back = 0x08, Enter = 0x0D, Left = 0x25, Up = 0x26, Right = 0x27, Down = 0x28, Delete = 0x2E,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad1 = 0x61, NumPad2, NumPad3, NumPad4, NumPad5, NumPad9 = 0x69,
        F1 = 0x70, F2, F3, F4, F5, F9 = 0x78, F10, F11, F12,
        LeftShift = 0xA0, RightShift, LeftControl, LeftAlt = 0xA4, RightAlt
    }

    public struct KeyboardState
    {
        readonly Keys[] keys;
        internal KeyboardState(Keys[] keys) { this.keys = keys; }
        public bool IsKeyDown(Keys key) => keys.Contains(key);
        public Keys[] GetPressedKeys() => (Keys[])keys.Clone();
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            InputFilter.DropReleased();
            return new KeyboardState(InputFilter.Down.Values.Distinct().ToArray());
        }
    }

    // Sees every message of the program's message loop: tracks the keys held and the wheel turned.
    internal class InputFilter : IMessageFilter
    {
        // keyed by scan code: Mono may report a numeric keypad key's release under another code (VK_PRIOR or 0 for NumPad9)
        internal static readonly Dictionary<int, Keys> Down = new Dictionary<int, Keys>();
        internal static int Wheel;

        internal static void Listen() => Application.AddMessageFilter(new InputFilter());

        // A release that reaches no window of the program, such as that of the key which closed a
        // dialog, sends no message: the X server's key map tells which held keys are really up.
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XQueryKeymap(IntPtr display, byte[] keys);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        static IntPtr display = Environment.OSVersion.Platform == PlatformID.Unix ? XOpenDisplay(IntPtr.Zero) : IntPtr.Zero;

        static int[] Keysyms(Keys key)
        {
            switch (key)
            {
                case Keys.LeftShift: return new[] { 0xFFE1, 0xFFE2 };
                case Keys.LeftControl: return new[] { 0xFFE3, 0xFFE4 };
                case Keys.LeftAlt: return new[] { 0xFFE9, 0xFFEA };
                case Keys.Back: case Keys.Enter: return new[] { 0xFF00 + (int)key };
                case Keys.Delete: return new[] { 0xFFFF };
            }
            if (key >= Keys.Left && key <= Keys.Down) return new[] { 0xFF51 + key - Keys.Left };
            if (key >= Keys.A && key <= Keys.Z) return new[] { 'a' + key - Keys.A };
            if (key >= Keys.NumPad1 && key <= Keys.NumPad9) return new[] { 0xFFB1 + key - Keys.NumPad1 };
            if (key >= Keys.F1 && key <= Keys.F12) return new[] { 0xFFBE + key - Keys.F1 };
            return new int[0];
        }

        internal static void DropReleased()
        {
            if (display == IntPtr.Zero) return;
            var map = new byte[32];
            XQueryKeymap(display, map);
            foreach (var held in Down.ToList())
            {
                var codes = Keysyms(held.Value).Select(sym => (int)XKeysymToKeycode(display, (IntPtr)sym)).Where(code => code != 0).ToList();
                if (codes.Count > 0 && !codes.Any(code => (map[code / 8] & (1 << (code % 8))) != 0)) Down.Remove(held.Key);
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105, WM_MOUSEWHEEL = 0x20A;
            if (m.Msg == WM_MOUSEWHEEL) Wheel += (short)((long)m.WParam >> 16);
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYDOWN && m.Msg != WM_SYSKEYUP) return false;
            int code = (int)m.WParam & 0xFF;
            Keys key = code == 0x10 ? Keys.LeftShift : code == 0x11 ? Keys.LeftControl : code == 0x12 ? Keys.LeftAlt : (Keys)code;
            int scanCode = (int)((long)m.LParam >> 16) & 0xFF;
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) Down[scanCode] = key;
            else Down.Remove(scanCode);
            return false;
        }
    }

    public enum ButtonState { Released, Pressed }

    public struct MouseState
    {
        public int X, Y, ScrollWheelValue;
        public ButtonState LeftButton;

        public static bool operator ==(MouseState a, MouseState b) => a.Equals(b);
        public static bool operator !=(MouseState a, MouseState b) => !a.Equals(b);
        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
    }

    public static class Mouse
    {
        // position in screen pixels: the program uses only the movement between states
        public static MouseState GetState() => new MouseState
        {
            X = Control.MousePosition.X,
            Y = Control.MousePosition.Y,
            ScrollWheelValue = InputFilter.Wheel,
            LeftButton = (Control.MouseButtons & MouseButtons.Left) != 0 ? ButtonState.Pressed : ButtonState.Released
        };
    }
}
