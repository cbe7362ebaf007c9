/*
 * Hosts a looping video theme that plays a video file next to the assembly and fades a background
 * image out once the video opens. The constructor subscribes to system display-change events and
 * to a MovieTheme's idle events. Initialize then builds the video, hooks the host's window shown
 * and hidden events, and starts playback. Idle and hidden states pause the video, while reset and
 * shown states resume it. Before a display change the video is removed, and it is rebuilt after
 * the change. Uninitialize unhooks the host and system events, and Dispose releases the
 * MovieTheme.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Reflection;
using Microsoft.Win32;
using Evritra.SimpleTap.AddOns;
using Evritra.TVT.Core.Logging;

namespace Evritra.Themes
{
    public partial class Plaid : UserControl, IPluggableTheme, IAddOnInit, IDisposable
    {
        const string AnimationFile = @"\Plaid.wmv";
        
        #region IDisposable Members

        // To detect redundant calls
        private bool m_disposed;

        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                CLog.writeException("Unhandled exception", "Dispose", e);
            }
        }

        /// <summary>
        /// Only the MovieTheme is released here. The video and the system event hooks are detached
        /// by Uninitialize, not by disposal.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            try
            {
                if (!m_disposed)
                {
                    if (bDisposing)
                    {
                        if (m_MovieTheme != null)
                        {
                            m_MovieTheme.Dispose();
                            m_MovieTheme = null;
                        }
                    }
                }
                m_disposed = true;
            }
            catch (Exception e)
            {
                CLog.writeException("Unhandled exception", "Dispose", e);
            }
        }

        ~Plaid()
        {
            Dispose(false);
        }

        #endregion

        #region IPluggableTheme Members
        public UserControl ThemeUI
        {
            get { return this; }
        }

        public Plaid()
        {
            InitializeComponent();

            // SystemEvents are static, so they hold a reference to this control until Uninitialize
            // removes these handlers.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.DisplaySettingsChanging += new EventHandler(SystemEvents_DisplaySettingsChanging);

            m_MovieTheme = new MovieTheme();
            // These idle events may arrive from another thread, which is why PlayTheme and
            // PauseTheme check the dispatcher.
            m_MovieTheme.IdleTimeReset += new EventHandler(m_MovieTheme_IdleTimeReset);
            m_MovieTheme.IdleTimeElapsed += new EventHandler(m_MovieTheme_IdleTimeElapsed);
        }

        private MovieTheme m_MovieTheme = null;
        private string m_File = null;
        private MediaElement animation;
        private IAddOnHost m_Host;

        public bool Initialize(IAddOnHost host, System.Collections.Specialized.StringDictionary stringTable)
        {
            bool result = false;

            
            // A null argument throws ArgumentNullException rather than returning false.
            if ((host == null) || (stringTable == null))
            {
                if (host == null)
                    throw new ArgumentNullException("host");
                else if (stringTable == null)
                    throw new ArgumentNullException("stringTable");
                return (result);
            }

            // GetAnimationFile returns an empty string on failure. CreateMediaElement then returns
            // null, so Initialize returns false without hooking the host or storing it.
            m_File = GetAnimationFile();
            animation = CreateMediaElement(m_File);

            if (animation != null)
            {
                myGrid.Children.Add(animation);

                host.MainWindowShown += new EventHandler(ThemeShown);
                host.MainWindowHidden += new EventHandler(ThemeHidden);

                m_Host = host;

                // The storyboard must exist before playback starts, because animation_MediaOpened
                // begins it and skips the fade if it is still null.
                AddFadeOut();

                // LoadedBehavior is Manual, so nothing plays until Play is called explicitly.
                animation.Play();

                result = true;
            }
            else
            {
                CLog.writeError("CreateMediaElement returned null", "Initialize");
            }

            return (result);
        }

        public void Uninitialize()
        {
            if (animation != null)
            {
                // Clearing Source releases the open media. The element itself stays in the grid.
                animation.Source = null;
                animation.MediaOpened -= animation_MediaOpened;
                animation.MediaEnded -= animation_MediaEnded;
            }

            if (m_Host != null)
            {
                m_Host.MainWindowShown -= ThemeShown;
                m_Host.MainWindowHidden -= ThemeHidden;
            }

            // Unhook events
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanging -= SystemEvents_DisplaySettingsChanging;
        }

        public void PlayTheme()
        {
            if (animation != null)
            {
                // Calls may come from a non-UI thread, such as the MovieTheme idle handlers. Those
                // are marshalled with a synchronous Dispatcher.Invoke, because a MediaElement may
                // only be used on its own thread.
                if (this.Dispatcher.CheckAccess())
                {
                    animation.Play();
                }
                else
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        animation.Play();
                    }));
                }
            }
        }

        public void PauseTheme()
        {
            if (animation != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    animation.Pause();
                }
                else
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        animation.Pause();
                    }));
                }
            }
        }
        #endregion

        private string GetAnimationFile()
        {
            string file = "";

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            if (null != myAssembly)
            {
                string PathToAssembly = "";
                try
                {
                    // CodeBase is a file URI. LocalPath turns it into a file system path, and its
                    // parent is the assembly's directory.
                    PathToAssembly = System.IO.Directory.GetParent(new System.Uri(myAssembly.GetName().CodeBase).LocalPath).FullName;
                }
                catch (Exception e)
                {
                    CLog.writeException("Unhandled exception", "GetAnimationFile", e);
                }
                if (false == string.IsNullOrEmpty(PathToAssembly))
                {
                    // AnimationFile starts with a backslash, so a directory of C:\Themes yields
                    // C:\Themes\Plaid.wmv.
                    file = PathToAssembly + AnimationFile;
                }
                else
                {
                    CLog.writeError("PathToAssembly is null or empty", "Initialize");
                }
            }
            else
            {
                CLog.writeError("Could not get Executing Assembly", "Initialize");
            }

            return file;
        }

        // create a new media element from a filename
        private MediaElement CreateMediaElement(string filename)
        {
            MediaElement ME = null;

            // if the path is null or empty, return null
            if (!string.IsNullOrEmpty(filename))
            {
                // if the file doesn't exist, return null
                if (File.Exists(filename))
                {
                    // create the media element
                    ME = new MediaElement();

                    ME.HorizontalAlignment = HorizontalAlignment.Center;
                    // UniformToFill keeps the aspect ratio and crops the overflow, so the video
                    // covers the whole grid at any display size.
                    ME.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    ME.StretchDirection = StretchDirection.Both;

                    ME.Source = new Uri(filename);
                    // Manual mode makes the explicit Play, Pause and Stop calls in this control
                    // the only way playback changes state.
                    ME.LoadedBehavior = MediaState.Manual;  // manual control

                    // specify when we want to play and stop the video
                    ME.MediaEnded += new RoutedEventHandler(animation_MediaEnded);
                    ME.MediaOpened += new RoutedEventHandler(animation_MediaOpened);
                }
                else
                {
                    CLog.writeError("Theme file does not exist: " + filename, "CreateMediaElement");
                }
            }
            else
            {
                CLog.writeError("Empty or null filename", "CreateMediaElement");
            }

            return ME;
        }

        private Storyboard myStoryboard;

        private void AddFadeOut()
        {
            DoubleAnimation backgroundFadeOut = new DoubleAnimation();
            backgroundFadeOut.From = 1.0;
            backgroundFadeOut.To = 0.0;
            // Fades opacity from 1.0 to 0.0 over one second. Because From is fixed, each run
            // starts fully opaque again.
            backgroundFadeOut.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            myStoryboard = new Storyboard();
            myStoryboard.Children.Add(backgroundFadeOut);
            // The target is resolved by name when the storyboard begins with this control as its
            // container, so background must be a named element in this control's name scope.
            Storyboard.SetTargetName(backgroundFadeOut, background.Name);
            Storyboard.SetTargetProperty(backgroundFadeOut, new PropertyPath(Image.OpacityProperty));

        }

        private void cleanAnimation()
        {
            if (animation != null)
            {
                // Stopping before removal halts playback. Nulling the field makes PlayTheme,
                // PauseTheme and the show and hide handlers skip the video until it is rebuilt.
                animation.Stop();
                myGrid.Children.Remove(animation);

                animation.MediaOpened -= animation_MediaOpened;
                animation.MediaEnded -= animation_MediaEnded;

                animation = null;
            }
        }

        private void m_MovieTheme_IdleTimeElapsed(object sender, EventArgs e)
        {
            PauseTheme();
        }

        private void m_MovieTheme_IdleTimeReset(object sender, EventArgs e)
        {
            PlayTheme();
        }

        #region Theme shown and hidden event handlers

        public void ThemeShown(object sender, EventArgs e)
        {
            // The constructor already hooked it, and Shown can come without Hidden: unhook first so
            // that one display change builds one video.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            if (animation != null)
            {
                animation.Play();
            }
        }

        public void ThemeHidden(object sender, EventArgs e)
        {
            // Only the Changed handler is removed, so a display change while hidden still removes
            // the video through the Changing handler. It is rebuilt only by a Changed event that
            // arrives after ThemeShown hooks it again.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);

            if (animation != null)
            {
                animation.Pause();
            }
        }
        #endregion

        #region Animation event callback functions
        // animation event finished playing
        private void animation_MediaEnded(Object sender, RoutedEventArgs e)
        {
            // rewind the video to the begining if the media has ended 
            if (animation != null)
            {
                // Rewinding to zero and calling Play again makes the video loop, since Manual mode
                // does not restart it.
                animation.Position = TimeSpan.FromSeconds(0.0);
                animation.Play();
            }
        }

        private void animation_MediaOpened(Object sender, RoutedEventArgs e)
        {
            // start the fadeout only when the video finished loading in...
            if (myStoryboard != null)
            {
                // Passing this lets the storyboard resolve the background name. Every rebuilt
                // video opens again, so the fade runs again after each display change.
                myStoryboard.Begin(this);
            }
        }
        #endregion

        #region Event callback functions

        // When the display settings are about to change, the video is removed so that
        // nothing is animated while the screen is rescaled; once the change is done,
        // the video is created again so that it fits the new dimensions.
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_File))
            {
                // The path is looked up again only if it was never found, for example when
                // Initialize failed to find the file.
                m_File = GetAnimationFile();
            }

            // If we have a file to assign...
            if (false == string.IsNullOrEmpty(m_File))
            {
                animation = CreateMediaElement(m_File);

                // Then assign it...
                if (animation != null)
                {
                    // The new element takes the place of the one cleanAnimation removed during
                    // DisplaySettingsChanging.
                    myGrid.Children.Add(animation);

                    animation.Play();
                }
            }
        }

        private void SystemEvents_DisplaySettingsChanging(object sender, EventArgs e)
        {
            // Runs before the screen is rescaled, so no video element is left animating during the
            // change.
            cleanAnimation();
        }
        #endregion
    }
}
