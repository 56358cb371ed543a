/*
 * Localizes a Windows Forms form by replacing any text written as a bracketed resource key with
 * the string the resource manager returns for that key. It rewrites the form title, then every
 * control recursively, then the main and context menu item trees. Texts not bracketed on both ends
 * are left unchanged.
 */
using System;
using System.Windows.Forms;

using Pegasus.Diagnostics;

namespace Pegasus.Globalization
{
	internal class ResourceForms
	{
		internal static void ApplyResoucesToForms( ResourceManager res, Form form )
		{
			ParamCode.AssertNotNull( res, "res" );
			ParamCode.AssertNotNull( form, "form" );

			// change form's title
			form.Text = ChangeString( res, form.Text );

			// process controls
			ProcessControls( res, form.Controls );

			// process menu
			if( form.Menu != null )
			{
				ProcessMenuItems( res, form.Menu.MenuItems );
			}

			if( form.ContextMenu != null )
			{
				ProcessMenuItems( res, form.ContextMenu.MenuItems );
			}
		}

		private static void ProcessControls( ResourceManager res, Control.ControlCollection controls )
		{
			ParamCode.AssertNotNull( res, "res" );
			ParamCode.AssertNotNull( controls, "controls" );

			foreach( Control ctrl in controls )
			{
				ProcessControl( res, ctrl );

				// Descends into child controls after the parent, so containers such as panels or
				// group boxes are localized at every depth.
				ProcessControls( res, ctrl.Controls );
			}
		}

		private static void ProcessControl( ResourceManager res, Control ctrl )
		{
			ParamCode.AssertNotNull( res, "res" );
			ParamCode.AssertNotNull( ctrl, "ctrl" );

			// change control's text
			ctrl.Text = ChangeString( res, ctrl.Text );
		}

		private static void ProcessMenuItems( ResourceManager res, Menu.MenuItemCollection menuItems )
		{
			ParamCode.AssertNotNull( res, "res" );
			ParamCode.AssertNotNull( menuItems, "menuItems" );

			foreach( MenuItem menu in menuItems )
			{
				menu.Text = ChangeString( res, menu.Text );

				// Submenus are handled recursively in the same way.
				ProcessMenuItems( res, menu.MenuItems );
			}
		}

		private static string ChangeString( ResourceManager res, string text )
		{
			ParamCode.AssertNotNull( res, "res" );
			ParamCode.AssertNotNull( text, "text" );

			if( IsResourceName( text ) == true )
			{
				text = res[GetResourceName( text )];
			}

			return text;
		}

		private static bool IsResourceName( string name )
		{
			// A text must start with '[' and end with ']' to count as a key, so "[OK]" matches
			// while "OK" or "[OK" does not.
			if( name != null && name.Length > 0 && name[0] == '[' && name[name.Length - 1] == ']' )
			{
				return true;
			}

			return false;
		}

		private static string GetResourceName( string name )
		{
			ParamCode.AssertNotEmpty( name, "name" );

			// Trim strips every leading and trailing bracket, so "[Title]" and "[[Title]]" both
			// yield the key "Title".
			return name.Trim( new char[] { '[', ']' } );
		}
	}
}
