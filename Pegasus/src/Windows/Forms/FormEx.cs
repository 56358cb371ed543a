using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Pegasus.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Pegasus.Diagnostics;

namespace Pegasus.Windows.Forms
{
    /// <summary>
    /// Base class for Windows Forms.  Implements methods, properties 
    /// and events that automatically saves / restores the window settings
    /// and user / application data.
    /// </summary>
    public class FormEx : System.Windows.Forms.Form
    {
        /// <summary>
        /// Key under which the last normal-state bounds are kept in user data.
        /// </summary>
        private const string SETTINGS_BOUNDS = "Window.Bounds";
        /// <summary>
        /// Key under which the last FormWindowState is kept in user data.
        /// </summary>
        private const string SETTINGS_STATE = "Window.State";
        private DictionaryApplicationData<string, object> m_appData;
        private DictionaryUserData<string, object> m_userData;
        /// <summary>
        /// Last bounds seen while the form was in the Normal state, so that closing while maximized
        /// still saves the restore size and position.
        /// </summary>
        private Rectangle m_windowBounds;

        /// <summary> 
        /// Initializes an instance of FormEx using default storeName.
        /// </summary>
        public FormEx()
        {
            // Every form built with this constructor shares one store, so their saved window
            // settings overwrite each other.
            m_appData = new DictionaryApplicationData<string, object>("DefaultDesigner");
            m_userData = new DictionaryUserData<string, object>("DefaultDesigner");
        }

        /// <summary>
        /// Initializes an instance of FormEx using the specified storeName.
        /// </summary>
        /// <param name="storeName">The name of the store.</param>
        public FormEx(string storeName)
        {
            // An empty name is rejected because it would be used as the store name for both
            // dictionaries.
            ParamCode.AssertNotEmpty(storeName, "storeName");
            m_appData = new DictionaryApplicationData<string, object>(storeName);
            m_userData = new DictionaryUserData<string, object>(storeName);
        }
        
        /// <summary>
        /// Gets the application data.  This property should be used for all
        /// objects that are globally scoped to all users of this page.
        /// </summary>
        /// <value>The dictionary of application data.</value>
        [Browsable(false)]
        public Dictionary<string, object> ApplicationData
        {
            get { return m_appData; }
        }

        /// <summary>
        /// Gets the user data.  This is a dictionary of values that are associated 
        /// with the current user's session of this page.  It can be used to store 
        /// any serializable value between sessions.
        /// </summary>
        /// <value>The dictionary of user data.</value>
        [Browsable(false)]
        public Dictionary<string, object> UserData
        {
            get { return m_userData; }
        }

        /// <summary>
        /// Invoked when the item loads.
        /// </summary>
        /// <param name="args">Generic event arguments.</param>
        protected override void OnLoad(System.EventArgs args)
        {
            base.OnLoad(args);
            // Runs after base.OnLoad, so Load handlers see the default bounds and the saved ones
            // are applied afterwards.
            LoadWindowSettings();
        }

        /// <summary>
        /// Invoked when the control is unloaded.
        /// </summary>
        /// <param name="args">Generic event arguments.</param>
        protected override void OnClosed(System.EventArgs args)
        {
            base.OnClosed(args);
            // Settings are written into user data before it is saved; the other way round would
            // lose this session's window placement.
            SaveWindowSettings();
            m_appData.Save();
            m_userData.Save();
        }

        /// <summary>
        /// Invokse when the form is resized.
        /// </summary>
        /// <param name="args">Generic event arguments.</param>
        protected override void OnResize(System.EventArgs args)
        {
            base.OnResize(args);
            // Bounds while maximized or minimized are not the restore bounds, so they are ignored.
            if (this.WindowState == FormWindowState.Normal)
            {
                m_windowBounds = this.Bounds;
            }
        }

        /// <summary>
        /// Invoked when the location of the window is changed.
        /// </summary>
        /// <param name="args">Generic event arguments.</param>
        protected override void OnLocationChanged(EventArgs args)
        {
            base.OnLocationChanged(args);
            if (this.WindowState == FormWindowState.Normal)
            {
                m_windowBounds = this.Bounds;
            }
        }

        /// <summary>
        /// Saves the Application Data for future sessions.
        /// </summary>
        protected void SaveApplciationData()
        {
            m_appData.Save();
        }

        /// <summary>
        /// Saves the User Data for future sessions.
        /// </summary>
        protected void SaveUserData()
        {
            m_userData.Save();
        }

        /// <summary>
        /// Saves the window settings for future sessions.
        /// </summary>
        private void SaveWindowSettings()
        {
            // Stores m_windowBounds rather than Bounds, because Bounds would be the maximized or
            // minimized rectangle.
            m_userData[SETTINGS_BOUNDS] = m_windowBounds;
            m_userData[SETTINGS_STATE] = this.WindowState;
        }

        /// <summary>
        /// Loads the window settings from previous sessions.
        /// </summary>
        private void LoadWindowSettings()
        {
            if (m_userData.ContainsKey(SETTINGS_BOUNDS))
            {
                // A value stored under this key that is not a Rectangle makes the cast throw
                // during OnLoad.
                Rectangle bounds = (Rectangle)m_userData[SETTINGS_BOUNDS];

                // make sure our window rectangle is visible
                if (!Pegasus.Windows.Forms.Desktop.Bounds.IntersectsWith(bounds))
                {
                    // window bounds are not on any desktop, prepare to center it
                    Rectangle location = Desktop.PrimaryDisplay.Bounds;

                    // make sure the window will fit (won't be so small the user CAN'T move it!)
                    if (bounds.Width > location.Width) { bounds.Width = location.Width; }
                    // Clamped to the primary display so the title bar can be reached; the saved
                    // width and height are otherwise kept.
                    if (bounds.Height > location.Height) { bounds.Height = location.Height; }

                    // center the window
                    int x = location.X + (location.Width / 2 - bounds.Width / 2);
                    // Example: display at 0,0 sized 1920x1080 and window 800x600 gives x = 960-400
                    // = 560 and y = 540-300 = 240.
                    int y = location.Y + (location.Height / 2 - bounds.Height / 2);
                    bounds = new Rectangle(x, y, bounds.Width, bounds.Height);
                }

                // m_windowBounds is set too, so that closing without any resize or move saves the
                // restored bounds again.
                this.m_windowBounds = this.Bounds = bounds;
            }

            // restore the last window state
            if (m_userData.ContainsKey(SETTINGS_STATE))
            {
                FormWindowState state = (FormWindowState)m_userData[SETTINGS_STATE];
                // A form restored as Minimized would open with nothing visible, so Minimized is
                // brought back as Normal.
                if (state == FormWindowState.Minimized)
                {
                    state = FormWindowState.Normal;
                }
                this.WindowState = state;
            }
        }
    }
}
