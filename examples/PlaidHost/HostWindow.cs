using System;
using System.Collections.Specialized;
using System.Windows;
using Evritra.SimpleTap.AddOns;
using Evritra.Themes;

namespace PlaidHost
{
    /// <summary>
    /// Does the host program's part for the Plaid theme: shows it, tells it when the window is
    /// hidden and shown, and releases it on close.
    /// </summary>
    public class HostWindow : Window, IAddOnHost
    {
        private readonly Plaid m_Theme = new Plaid();
        private bool m_Hidden;

        public event EventHandler MainWindowShown;
        public event EventHandler MainWindowHidden;

        [STAThread]
        public static void Main()
        {
            new Application().Run(new HostWindow());
        }

        public HostWindow()
        {
            Title = "Plaid";
            m_Theme.Initialize(this, new StringDictionary());
            Content = m_Theme.ThemeUI;
        }

        // One Shown for each Hidden, as the theme's handlers pair them.
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (WindowState == WindowState.Minimized && !m_Hidden)
            {
                m_Hidden = true;
                MainWindowHidden?.Invoke(this, EventArgs.Empty);
            }
            else if (WindowState != WindowState.Minimized && m_Hidden)
            {
                m_Hidden = false;
                MainWindowShown?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            m_Theme.Uninitialize();
            m_Theme.Dispose();
            base.OnClosed(e);
        }
    }
}
