using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using WLSBoostrapper.Interface;
using WLSBoostrapper.Service;

namespace WLSBoostrapper
{
    /// <summary>
    /// Shows the progress of the chosen downloader
    /// </summary>
    public class DownloadsForm : Form
    {
        /// <summary>
        /// The open downloads form, where the downloaders find their progress bars and labels
        /// </summary>
        public static DownloadsForm dForm;
        private readonly string downloadType;

        static DownloadsForm()
        {
            //the downloaders also show and place the rows from their own threads; under Mono a paint that meets such a change
            //can fail, and an unhandled paint error would close every window, so it is written out and the window goes on
            Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception);
        }

        public DownloadsForm(string downloadType)
        {
            dForm = this;
            this.downloadType = downloadType;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "Beldelix Kurulum";
            this.ClientSize = new Size(640, 400);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(new Label { Text = "Kurulum işlemleri yapılıyor. Lütfen bekleyiniz.", Location = new Point(44, 40), AutoSize = true, Font = new Font("Microsoft Sans Serif", 11F) });
            //progress rows of the downloaders, placed and shown by BaseDownloader
            foreach (string name in new[] { "BeldelixServer", "BeldelixLocalService", "MySQL", "Update" })
            {
                this.Controls.Add(new ProgressBar { Name = "progProcess" + name, Size = new Size(550, 23), Visible = false });
                this.Controls.Add(new RowLabel { Name = "progLabel" + name, Size = new Size(550, 35), Visible = false });
            }
            this.Shown += DownloadsForm_Shown;
        }

        /// <summary>
        /// Runs the chosen downloader on a background thread
        /// </summary>
        private void DownloadsForm_Shown(object sender, EventArgs e)
        {
            //the rows get their handles on this thread, so that the downloaders can show and update them from theirs
            foreach (Control control in this.Controls)
            {
                IntPtr handle = control.Handle;
            }
            Thread downloadThread = new Thread(() =>
            {
                IDownloader downloader = (IDownloader)Activator.CreateInstance(Type.GetType(string.Format("WLSBoostrapper.Service.{0}Downloader", downloadType)));
                new ManageDownloader(downloader).Download();
            });
            downloadThread.IsBackground = true;
            downloadThread.Start();
        }

        /// <summary>
        /// Applies a change to a row's control on the window's thread: Invoke when another thread makes it, directly when
        /// the control has no handle yet
        /// </summary>
        public static void OnWindowThread(Control control, Action change)
        {
            if (control.InvokeRequired) control.Invoke(change);
            else change();
        }

        /// <summary>
        /// A row's label. The downloaders change it from their own threads; it takes each change on the window's
        /// thread, since Mono fails to paint a label whose text or font another thread changes meanwhile.
        /// </summary>
        private class RowLabel : Label
        {
            public override string Text
            {
                get { return base.Text; }
                set { OnWindowThread(this, () => base.Text = value); }
            }

            public override Font Font
            {
                get { return base.Font; }
                set { OnWindowThread(this, () => base.Font = value); }
            }

            public override Color ForeColor
            {
                get { return base.ForeColor; }
                set { OnWindowThread(this, () => base.ForeColor = value); }
            }
        }
    }
}
