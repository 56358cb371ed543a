/*
 * Dialog to view and change the levels of the log4net loggers in the default repository, which is
 * cast to Hierarchy. The constructor fills the level combo with "(inherited)" and every level in
 * the level map, sorted. It then lists the root logger first and the current loggers after it,
 * sorted by name. The chosen levels live only as the Level column text of the rows: selecting a
 * row copies its text into the combo, and changing the combo writes the text back to the row. OK
 * applies every row to the logger held in its Tag, and Cancel changes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Pegasus.ServiceProcess;

namespace Pegasus.Windows.Forms.Log4Net
{
    /// <summary>
    /// Dialog listing the root logger and the current loggers of the log4net hierarchy with their
    /// levels; the levels chosen are set on the loggers when the dialog closes with OK.
    /// </summary>
    internal class FormConfigLog4Net : FormEx
    {
        /// <summary>
        /// Shown for a logger without a level of its own, which takes its parent's.
        /// </summary>
        private const string LEVEL_INHERITED = "(inherited)";
        /// <summary>
        /// The cast throws if the default repository is not a log4net Hierarchy.
        /// </summary>
        private Hierarchy m_hierarchy = (Hierarchy)LogManager.GetRepository();
        private ListView ListLoggers;
        private ComboBox ComboLevel;
        private Label LabelLevel;
        private Button ButtonOK;
        private Button ButtonCancel;

        /// <summary>
        /// Initializes the dialog with the loggers and levels of the hierarchy.
        /// </summary>
        /// <param name="serviceName">The service name, shown in the title and naming the stored window settings.</param>
        /// <param name="appender">The appender of the service window, which shows what the levels let through.</param>
        public FormConfigLog4Net(string serviceName, ServiceApplicationAppender appender)
            : base(serviceName + "Log4NetSettings")
        {
            InitializeComponent();
            this.Text = serviceName + " - Log4Net Configuration";

            // the levels the hierarchy knows, lowest first
            Level[] levels = new Level[m_hierarchy.LevelMap.AllLevels.Count];
            m_hierarchy.LevelMap.AllLevels.CopyTo(levels, 0);
            // Levels compare by their numeric value, so for example DEBUG sorts before INFO, and
            // INFO before WARN.
            Array.Sort(levels);
            // "(inherited)" is the first item and stands for a null level.
            ComboLevel.Items.Add(LEVEL_INHERITED);
            foreach (Level level in levels)
            {
                ComboLevel.Items.Add(level.Name);
            }

            AddLogger(m_hierarchy.Root);
            ILogger[] loggers = m_hierarchy.GetCurrentLoggers();
            // An ordinal comparison puts a name before every name that extends it, for example
            // "App" before "App.Data".
            Array.Sort(loggers, delegate(ILogger a, ILogger b) { return string.CompareOrdinal(a.Name, b.Name); });
            foreach (ILogger logger in loggers)
            {
                // Loggers that are not a Logger become null here, and AddLogger skips them.
                AddLogger(logger as Logger);
            }
        }

        private void AddLogger(Logger logger)
        {
            if (logger != null)
            {
                ListViewItem item = new ListViewItem(logger.Name);
                item.SubItems.Add(logger.Level != null ? logger.Level.Name : LEVEL_INHERITED);
                item.Tag = logger;
                ListLoggers.Items.Add(item);
            }
        }

        private void ListLoggers_SelectedIndexChanged(object sender, EventArgs args)
        {
            ComboLevel.Enabled = ListLoggers.SelectedItems.Count > 0;
            if (ComboLevel.Enabled)
            {
                // Setting the item raises ComboLevel_SelectedIndexChanged, which writes the same
                // text back, so the row is left as it was.
                ComboLevel.SelectedItem = ListLoggers.SelectedItems[0].SubItems[1].Text;
            }
        }

        private void ComboLevel_SelectedIndexChanged(object sender, EventArgs args)
        {
            // The checks keep a cleared combo, or a combo change with no row selected, from
            // writing to a row.
            if (ListLoggers.SelectedItems.Count > 0 && ComboLevel.SelectedItem != null)
            {
                ListLoggers.SelectedItems[0].SubItems[1].Text = (string)ComboLevel.SelectedItem;
            }
        }

        private void ButtonOK_Click(object sender, EventArgs args)
        {
            // Every row is applied, not only the changed ones. A level name is looked up in
            // LevelMap, and "(inherited)" becomes null.
            foreach (ListViewItem item in ListLoggers.Items)
            {
                // The root logger refuses a null level and keeps its own.
                string levelName = item.SubItems[1].Text;
                ((Logger)item.Tag).Level = levelName != LEVEL_INHERITED ? m_hierarchy.LevelMap[levelName] : null;
            }
        }

        /// <summary>
        /// The combo starts disabled until a row is selected. OK and Cancel close the dialog
        /// through their DialogResult, and OK also runs ButtonOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.ListLoggers = new ListView();
            this.LabelLevel = new Label();
            this.ComboLevel = new ComboBox();
            this.ButtonOK = new Button();
            this.ButtonCancel = new Button();
            this.SuspendLayout();
            // 
            // ListLoggers
            // 
            this.ListLoggers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ListLoggers.Columns.Add("Logger", 280);
            this.ListLoggers.Columns.Add("Level", 100);
            this.ListLoggers.FullRowSelect = true;
            this.ListLoggers.HideSelection = false;
            this.ListLoggers.Location = new Point(8, 8);
            this.ListLoggers.MultiSelect = false;
            this.ListLoggers.Size = new Size(404, 276);
            this.ListLoggers.View = View.Details;
            this.ListLoggers.SelectedIndexChanged += new EventHandler(this.ListLoggers_SelectedIndexChanged);
            // 
            // LabelLevel
            // 
            this.LabelLevel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.LabelLevel.AutoSize = true;
            this.LabelLevel.Location = new Point(8, 295);
            this.LabelLevel.Text = "Level of the selected logger:";
            // 
            // ComboLevel
            // 
            this.ComboLevel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.ComboLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ComboLevel.Enabled = false;
            this.ComboLevel.Location = new Point(180, 292);
            this.ComboLevel.Size = new Size(160, 21);
            this.ComboLevel.SelectedIndexChanged += new EventHandler(this.ComboLevel_SelectedIndexChanged);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonOK.DialogResult = DialogResult.OK;
            this.ButtonOK.Location = new Point(256, 326);
            this.ButtonOK.Size = new Size(75, 23);
            this.ButtonOK.Text = "OK";
            this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonCancel.DialogResult = DialogResult.Cancel;
            this.ButtonCancel.Location = new Point(337, 326);
            this.ButtonCancel.Size = new Size(75, 23);
            this.ButtonCancel.Text = "Cancel";
            // 
            // FormConfigLog4Net
            // 
            this.AcceptButton = this.ButtonOK;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new Size(420, 357);
            this.Controls.Add(this.ListLoggers);
            this.Controls.Add(this.LabelLevel);
            this.Controls.Add(this.ComboLevel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
