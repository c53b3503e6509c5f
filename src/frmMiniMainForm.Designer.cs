using System.Drawing;
using System.Windows.Forms;

namespace winVEXOSUtil
{
    partial class frmMiniMainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lblInfo1 = new Label();
            cmdMainButton = new Button();
            cmdTextUI = new Button();
            cmdGraphicalUI = new Button();
            progBrainUpdate = new ProgressBar();
            lblTetherRequired = new Label();
            txtVEXosPath = new TextBox();
            cmdBrowse = new Button();
            cmdInstallVEXos = new Button();
            lblUnlock = new LinkLabel();
            dgvPrivateBeta = new DataGridView();
            colPackage = new DataGridViewTextBoxColumn();
            txtRobotname = new TextBox();
            pbBotName = new PictureBox();
            lblState = new Label();
            button1 = new Button();
            button2 = new Button();
            pnlAdvanced = new Panel();
            pbAdvBrain = new PictureBox();
            pbController = new PictureBox();
            lblAdvancedScreen = new Label();
            progAdvBrainUpdate = new ProgressBar();
            toolTip = new ToolTip(components);
            StatusTimer = new Timer(components);
            deviceTimer = new Timer(components);
            pnlAdvanced.SuspendLayout();
            SuspendLayout();
            lblInfo1.Location = new Point(12, 12);
            lblInfo1.Size = new Size(496, 36);
            cmdMainButton.Location = new Point(12, 56);
            cmdMainButton.Size = new Size(140, 28);
            cmdMainButton.Click += cmdMainButton_Click;
            cmdTextUI.Location = new Point(12, 56);
            cmdTextUI.Size = new Size(140, 28);
            cmdTextUI.Text = "Text updater";
            cmdTextUI.Click += cmdTextUI_Click;
            cmdGraphicalUI.Location = new Point(160, 56);
            cmdGraphicalUI.Size = new Size(140, 28);
            cmdGraphicalUI.Text = "Graphical updater";
            cmdGraphicalUI.Click += cmdGraphicalUI_Click;
            progBrainUpdate.Location = new Point(12, 92);
            progBrainUpdate.Size = new Size(496, 20);
            lblTetherRequired.AutoSize = true;
            lblTetherRequired.ForeColor = Color.Red;
            lblTetherRequired.Location = new Point(12, 118);
            lblTetherRequired.Text = "The brain is connected by radio: connect it with its USB cable to update it.";
            lblTetherRequired.Visible = false;
            txtVEXosPath.Location = new Point(12, 142);
            txtVEXosPath.Size = new Size(330, 20);
            cmdBrowse.Location = new Point(348, 140);
            cmdBrowse.Text = "Browse...";
            cmdBrowse.Click += cmdBrowse_Click;
            cmdInstallVEXos.Location = new Point(431, 140);
            cmdInstallVEXos.Size = new Size(77, 23);
            cmdInstallVEXos.Text = "Install";
            cmdInstallVEXos.Click += cmdInstallVEXos_Click;
            lblUnlock.AutoSize = true;
            lblUnlock.Location = new Point(12, 172);
            lblUnlock.Text = "Unlock the private beta packages";
            lblUnlock.LinkClicked += lblUnlock_LinkClicked;
            dgvPrivateBeta.AllowUserToAddRows = false;
            dgvPrivateBeta.AllowUserToDeleteRows = false;
            dgvPrivateBeta.Columns.Add(colPackage);
            dgvPrivateBeta.Location = new Point(12, 192);
            dgvPrivateBeta.ReadOnly = true;
            dgvPrivateBeta.RowHeadersVisible = false;
            dgvPrivateBeta.Size = new Size(496, 90);
            dgvPrivateBeta.Visible = false;
            colPackage.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colPackage.HeaderText = "Private beta packages";
            txtRobotname.Location = new Point(12, 292);
            txtRobotname.Size = new Size(200, 20);
            pbBotName.BorderStyle = BorderStyle.FixedSingle;
            pbBotName.Location = new Point(218, 292);
            pbBotName.Size = new Size(24, 20);
            pbBotName.Click += pbBotName_Click;
            lblState.AutoSize = true;
            lblState.Location = new Point(250, 295);
            lblState.MouseClick += lblState_Click;
            button1.Location = new Point(350, 290);
            button1.Text = "Mode on";
            button1.Click += button1_Click;
            button2.Location = new Point(433, 290);
            button2.Text = "Mode off";
            button2.Click += button2_Click;
            pnlAdvanced.Controls.AddRange(new Control[] { pbAdvBrain, pbController, lblAdvancedScreen, progAdvBrainUpdate });
            pnlAdvanced.Location = new Point(0, 322);
            pnlAdvanced.Size = new Size(520, 304);
            pbAdvBrain.Location = new Point(12, 8);
            pbAdvBrain.Size = new Size(160, 120);
            pbController.Location = new Point(348, 8);
            pbController.Size = new Size(160, 120);
            lblAdvancedScreen.Location = new Point(12, 136);
            lblAdvancedScreen.Size = new Size(496, 20);
            progAdvBrainUpdate.Location = new Point(12, 160);
            progAdvBrainUpdate.Size = new Size(496, 20);
            toolTip.ShowAlways = true;
            StatusTimer.Interval = 500;
            StatusTimer.Tick += StatusTimer_Tick;
            deviceTimer.Interval = 1000;
            deviceTimer.Tick += deviceTimer_Tick;
            ClientSize = new Size(520, 626);
            Controls.AddRange(new Control[] { lblInfo1, cmdMainButton, cmdTextUI, cmdGraphicalUI, progBrainUpdate, lblTetherRequired, txtVEXosPath, cmdBrowse, cmdInstallVEXos, lblUnlock, dgvPrivateBeta, txtRobotname, pbBotName, lblState, button1, button2, pnlAdvanced });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Text = "Robot brain firmware updater";
            Load += frmMiniMainForm_Load;
            pnlAdvanced.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private Label lblInfo1;
        private Button cmdMainButton;
        private Button cmdTextUI;
        private Button cmdGraphicalUI;
        private ProgressBar progBrainUpdate;
        private Label lblTetherRequired;
        private TextBox txtVEXosPath;
        private Button cmdBrowse;
        private Button cmdInstallVEXos;
        private LinkLabel lblUnlock;
        private DataGridView dgvPrivateBeta;
        private DataGridViewTextBoxColumn colPackage;
        private TextBox txtRobotname;
        private PictureBox pbBotName;
        private Label lblState;
        private Button button1;
        private Button button2;
        private Panel pnlAdvanced;
        private PictureBox pbAdvBrain;
        private PictureBox pbController;
        private Label lblAdvancedScreen;
        private ProgressBar progAdvBrainUpdate;
        private ToolTip toolTip;
        private Timer StatusTimer;
        private Timer deviceTimer;
    }
}
