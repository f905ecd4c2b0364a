// Stand-in for the dashboard host program's helpers (ctlcntrv): strings from the application's
// resources, no policy store (every policy has its default), skin folder, focus and language.
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace ControlCenter
{
    public static class InfraTools
    {
        public static string GetString(string key)
        {
            return (string)Application.Current.FindResource(key);
        }

        public static T GetPolicy<T>(string name, T defaultValue)
        {
            return defaultValue;
        }

        public static void ShowError(Window owner, Exception e)
        {
            if (owner == null)
                MessageBox.Show(e.Message);
            else
                MessageBox.Show(owner, e.Message);
        }

        /// <summary>
        /// True when both are null or both hold the same bytes.
        /// </summary>
        public static bool IsByteArrayEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }

    public static class Skin
    {
        public static string GetSkinPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");
        }
    }

    public static class FocusHelper
    {
        public static void Focus(UIElement element)
        {
            Keyboard.Focus(element);
        }
    }

    public static class Constants
    {
        public const string UpgradeWebPage = "UpgradeWebPage";
        public const string UpgradeWebPageDefault = "http://www.example.com/upgrade";
    }

    public static class UnmanagedUtils
    {
        public static int InfraGetLangId()
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
