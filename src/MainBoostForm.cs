using System;
using System.Drawing;
using System.Windows.Forms;

namespace WLSBoostrapper
{
    /// <summary>
    /// Start window, choosing what to install
    /// </summary>
    public class MainBoostForm : Form
    {
        public MainBoostForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "Beldelix Kurulum";
            this.ClientSize = new Size(420, 290);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(new Label { Text = "Lütfen yapmak istediğiniz işlemi seçiniz.", Location = new Point(40, 25), AutoSize = true });
            AddButton("Tümünü Kur", "All", 60);
            AddButton("Beldelix Server Kur", "BeldelixServer", 110);
            AddButton("Beldelix Lokal Servis Kur", "BeldelixLocalService", 160);
            AddButton("Veritabanı Kontrolü", "MySQL", 210);
        }

        private void AddButton(string text, string downloadType, int positionY)
        {
            Button button = new Button { Text = text, Location = new Point(40, positionY), Size = new Size(340, 40) };
            button.Click += (sender, e) =>
            {
                this.Hide();
                new DownloadsForm(downloadType).ShowDialog();
                this.Close();
            };
            this.Controls.Add(button);
        }
    }
}
