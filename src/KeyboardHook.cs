/*
 * Installs a keyboard hook for the creating thread in the constructor and removes it in Dispose.
 * Each key message is split by its transition bit into a release for keyUp or a press for keyDown,
 * which gets the virtual-key code and the scan code. Exceptions in the callbacks are logged, so
 * none goes back into Windows. IsDown and PostChar are static helpers that work without a hook.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace AdlamOffice
{
    // A Windows keyboard hook (WH_KEYBOARD) on the thread that creates it. Keys reach the
    // callbacks only while the focused window's class is accepted; keyDown returns true to
    // swallow the key.
    public sealed class KeyboardHook : IDisposable
    {
        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetFocus();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        private const int WH_KEYBOARD = 2;
        private const int WM_CHAR = 0x0102;

        private readonly Func<string, bool> accepts;
        private readonly Func<int, int, bool> keyDown;
        private readonly Action<int> keyUp;
        private readonly HookProc proc;   // kept alive while hooked
        private IntPtr hook;

        public KeyboardHook(Func<string, bool> accepts, Func<int, int, bool> keyDown, Action<int> keyUp)
        {
            this.accepts = accepts;
            this.keyDown = keyDown;
            this.keyUp = keyUp;
            proc = Hooked;
            // hMod is zero and the thread id is the current one, which limits the hook to this
            // thread's messages; AppDomain.GetCurrentThreadId gives the Windows thread id the API
            // expects, not the managed id.
            hook = SetWindowsHookEx(WH_KEYBOARD, proc, IntPtr.Zero, AppDomain.GetCurrentThreadId());
            if (hook == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        private IntPtr Hooked(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // A negative code is passed on untouched, so the callbacks run only for a code of
                // zero or above.
                if (code >= 0 && accepts(FocusedClass()))
                {
                    int vk = wParam.ToInt32();
                    // Bit 31 of lParam is set on release, and bits 16 to 23 hold the scan code:
                    // 0xC0380001 is a release with scan code 0x38.
                    long flags = lParam.ToInt64();
                    if ((flags & 0x80000000L) != 0) keyUp(vk);
                    else if (keyDown(vk, (int)((flags >> 16) & 0xFF))) return (IntPtr)1;
                }
            }
            catch (Exception ex) { Log.Error("KeyboardHook", ex); }
            // Reached for every key that is not swallowed, including after a logged exception, so
            // a failing callback lets the key through.
            return CallNextHookEx(hook, code, wParam, lParam);
        }

        private static string FocusedClass()
        {
            StringBuilder name = new StringBuilder(256);
            // Gives the empty string when nothing has focus or the name can't be read; accepts
            // then decides that case.
            return GetClassName(GetFocus(), name, name.Capacity) > 0 ? name.ToString() : string.Empty;
        }

        public static bool IsDown(int vk)
        {
            // The high bit of GetKeyState's result is set while the key is held.
            return (GetKeyState(vk) & 0x8000) != 0;
        }

        // Types a character into the focused window, one WM_CHAR a UTF-16 unit.
        public static void PostChar(int codePoint)
        {
            IntPtr focus = GetFocus();
            // A code point above 0xFFFF becomes two UTF-16 units and so two messages, and lParam 1
            // is a repeat count of one; ConvertFromUtf32 throws for a surrogate or for a value
            // above 0x10FFFF.
            foreach (char unit in char.ConvertFromUtf32(codePoint))
                PostMessage(focus, WM_CHAR, (IntPtr)unit, (IntPtr)1);
        }

        public void Dispose()
        {
            // Once unhooked it returns at once, so a second Dispose does nothing.
            if (hook == IntPtr.Zero) return;
            UnhookWindowsHookEx(hook);
            hook = IntPtr.Zero;
        }
    }
}
