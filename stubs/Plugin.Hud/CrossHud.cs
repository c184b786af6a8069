// Stand-in for the Plugin.Hud package, which the registry does not serve. A HUD is an overlay on
// the phone's screen; this one writes what it would show to the console.
using System;
using Plugin.Hud.Abstractions;

namespace Plugin.Hud
{
    public static class CrossHud
    {
        public static IHud Current { get; } = new ConsoleHud();
    }

    class ConsoleHud : IHud
    {
        public void Show(string loadingMessage = null, float progress = -1, MaskType maskType = MaskType.Clear, bool centered = true,
            Action cancelCallback = null, string cancelText = null, Action tapCallback = null, TimeSpan? timeout = null)
        {
            Console.WriteLine("[HUD] " + loadingMessage);
        }

        public void ShowSuccess(string successMessage)
        {
            Console.WriteLine("[HUD] " + successMessage);
        }

        public void Dismiss()
        {
        }
    }
}

namespace Plugin.Hud.Abstractions
{
    public enum MaskType
    {
        Clear
    }

    public interface IHud
    {
        void Show(string loadingMessage = null, float progress = -1, MaskType maskType = MaskType.Clear, bool centered = true,
            Action cancelCallback = null, string cancelText = null, Action tapCallback = null, TimeSpan? timeout = null);
        void ShowSuccess(string successMessage);
        void Dismiss();
    }
}
