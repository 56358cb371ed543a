using System;
using System.Windows.Forms;

namespace Pegasus.Windows.Forms
{
	/// <summary>
	/// Helps you manage your desktop, virtual or non-virtual
	/// </summary>
	public static class Desktop
	{

#region Properties

		/// <summary>
		/// All the display screens on your computer
		/// </summary>
		public static Screen[] AllDisplays
		{
			get
			{
				return Screen.AllScreens;
			}
        }

        /// <summary>
        /// Returns the primary display.
        /// </summary>
        public static Screen PrimaryDisplay
        {
            get
            {
                return Screen.PrimaryScreen;
            }
        }

        /// <summary>
        /// All desktop over displays on your computer
        /// </summary>
        public static System.Drawing.Rectangle Bounds
        {
            get
            {
                // Starts at the empty rectangle at 0,0, so the result always contains the origin,
                // even if no screen covers it.
                System.Drawing.Rectangle desktop = new System.Drawing.Rectangle();
                foreach (Screen screen in Screen.AllScreens)
                {
                    System.Drawing.Rectangle b = screen.Bounds;
                    int right = Math.Max(b.Right, desktop.Right);
                    int bottom = Math.Max(b.Bottom, desktop.Bottom);
                    desktop.X = Math.Min(b.X, desktop.X);
                    desktop.Y = Math.Min(b.Y, desktop.Y);
                    // Example: screens 0,0 1920x1080 and -1280,0 1280x1024 give X=-1280,
                    // Width=1920-(-1280)=3200 and Height=1080.
                    desktop.Width = right - desktop.X;
                    desktop.Height = bottom - desktop.Y;
                }
                return desktop;
            }			
		}
		#endregion
	}

}
