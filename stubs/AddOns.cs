// Stand-in for the host program's add-on contract, which cannot be had here: only what Plaid
// implements or calls.
using System;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Evritra.SimpleTap.AddOns
{
    public interface IPluggableTheme
    {
        UserControl ThemeUI { get; }
        void PlayTheme();
        void PauseTheme();
    }

    public interface IAddOnInit
    {
        bool Initialize(IAddOnHost host, StringDictionary stringTable);
        void Uninitialize();
    }

    public interface IAddOnHost
    {
        event EventHandler MainWindowShown;
        event EventHandler MainWindowHidden;
    }
}
