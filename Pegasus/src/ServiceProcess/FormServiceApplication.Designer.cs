namespace Pegasus.ServiceProcess
{
    internal partial class FormServiceApplication
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip StatusBar;
        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem MenuFile;
        private System.Windows.Forms.ToolStripMenuItem MenuExit;
        private System.Windows.Forms.RichTextBox TextTrace;
        private System.Windows.Forms.ToolStripMenuItem MenuConfig;
        private System.Windows.Forms.ToolStripSeparator FileMenuSep;
        private System.Windows.Forms.ToolStripMenuItem MenuPause;
        private System.Windows.Forms.ToolStripMenuItem MenuShutdown;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormServiceApplication));
            this.StatusBar = new System.Windows.Forms.StatusStrip();
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.MenuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuPause = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.FileMenuSep = new System.Windows.Forms.ToolStripSeparator();
            this.MenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.TextTrace = new System.Windows.Forms.RichTextBox();
            this.MenuShutdown = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusBar
            // 
            this.StatusBar.Location = new System.Drawing.Point(0, 492);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(786, 22);
            this.StatusBar.TabIndex = 0;
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuFile});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(786, 24);
            this.MainMenu.TabIndex = 1;
            this.MainMenu.Text = "Main Menu";
            // 
            // MenuFile
            // 
            this.MenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuPause,
            this.MenuConfig,
            this.FileMenuSep,
            this.MenuShutdown,
            this.MenuExit});
            this.MenuFile.Name = "MenuFile";
            this.MenuFile.Size = new System.Drawing.Size(37, 20);
            this.MenuFile.Text = "&File";
            // 
            // MenuPause
            // 
            this.MenuPause.Name = "MenuPause";
            this.MenuPause.Size = new System.Drawing.Size(205, 22);
            this.MenuPause.Text = "Pause Service";
            this.MenuPause.Click += new System.EventHandler(this.MenuPause_Click);
            // 
            // MenuConfig
            // 
            this.MenuConfig.Name = "MenuConfig";
            this.MenuConfig.Size = new System.Drawing.Size(205, 22);
            this.MenuConfig.Text = "Log4Net &Configuration...";
            this.MenuConfig.Click += new System.EventHandler(this.MenuConfig_Click);
            // 
            // FileMenuSep
            // 
            this.FileMenuSep.Name = "FileMenuSep";
            this.FileMenuSep.Size = new System.Drawing.Size(202, 6);
            // 
            // MenuExit
            // 
            this.MenuExit.Name = "MenuExit";
            this.MenuExit.Size = new System.Drawing.Size(205, 22);
            this.MenuExit.Text = "E&xit";
            this.MenuExit.Click += new System.EventHandler(this.MenuExit_Click);
            // 
            // TextTrace
            // 
            this.TextTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextTrace.Location = new System.Drawing.Point(0, 24);
            this.TextTrace.Name = "TextTrace";
            this.TextTrace.Size = new System.Drawing.Size(786, 468);
            this.TextTrace.TabIndex = 2;
            this.TextTrace.Text = "";
            this.TextTrace.WordWrap = false;
            // 
            // MenuShutdown
            // 
            this.MenuShutdown.Name = "MenuShutdown";
            this.MenuShutdown.Size = new System.Drawing.Size(205, 22);
            this.MenuShutdown.Text = "&Shutdown";
            this.MenuShutdown.Click += new System.EventHandler(this.MenuShutdown_Click);
            // 
            // FormServiceApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(786, 514);
            this.Controls.Add(this.TextTrace);
            this.Controls.Add(this.StatusBar);
            this.Controls.Add(this.MainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MainMenu;
            this.Name = "FormServiceApplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "[Service Title]";
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
