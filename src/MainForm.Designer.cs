namespace MELNORA
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.vpnStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuVpn = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuChromiumProxy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuChromium = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuMore = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAndroid = new System.Windows.Forms.ToolStripMenuItem();
            this.menuGithub = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEmailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label = new System.Windows.Forms.Label();
            this.labelPercent = new System.Windows.Forms.Label();
            this.notifyIconMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyIconMenuStrip;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.Click += new System.EventHandler(this.notifyIcon_Click);
            // 
            // notifyIconMenuStrip
            // 
            this.notifyIconMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.vpnStatusToolStripMenuItem,
            this.menuVpn,
            this.toolStripMenuItem4,
            this.menuChromiumProxy,
            this.menuChromium,
            this.toolStripMenuItem2,
            this.menuMore,
            this.menuQuit});
            this.notifyIconMenuStrip.Name = "notifyIconMenuStrip";
            resources.ApplyResources(this.notifyIconMenuStrip, "notifyIconMenuStrip");
            // 
            // vpnStatusToolStripMenuItem
            // 
            resources.ApplyResources(this.vpnStatusToolStripMenuItem, "vpnStatusToolStripMenuItem");
            this.vpnStatusToolStripMenuItem.Name = "vpnStatusToolStripMenuItem";
            // 
            // menuVpn
            // 
            this.menuVpn.Name = "menuVpn";
            resources.ApplyResources(this.menuVpn, "menuVpn");
            this.menuVpn.Click += new System.EventHandler(this.menuVpn_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // menuChromiumProxy
            // 
            this.menuChromiumProxy.Name = "menuChromiumProxy";
            resources.ApplyResources(this.menuChromiumProxy, "menuChromiumProxy");
            this.menuChromiumProxy.Click += new System.EventHandler(this.menuChromiumProxy_Click);
            // 
            // menuChromium
            // 
            this.menuChromium.Name = "menuChromium";
            resources.ApplyResources(this.menuChromium, "menuChromium");
            this.menuChromium.Click += new System.EventHandler(this.menuChromium_Click);
            // 
            // menuMore
            // 
            this.menuMore.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAndroid,
            this.menuGithub,
            this.menuEmailToolStripMenuItem});
            this.menuMore.Name = "menuMore";
            resources.ApplyResources(this.menuMore, "menuMore");
            // 
            // menuAndroid
            // 
            this.menuAndroid.Name = "menuAndroid";
            resources.ApplyResources(this.menuAndroid, "menuAndroid");
            this.menuAndroid.Click += new System.EventHandler(this.menuAndroid_Click);
            // 
            // menuGithub
            // 
            this.menuGithub.Name = "menuGithub";
            resources.ApplyResources(this.menuGithub, "menuGithub");
            this.menuGithub.Click += new System.EventHandler(this.menuGithub_Click);
            // 
            // menuEmailToolStripMenuItem
            // 
            this.menuEmailToolStripMenuItem.Name = "menuEmailToolStripMenuItem";
            resources.ApplyResources(this.menuEmailToolStripMenuItem, "menuEmailToolStripMenuItem");
            this.menuEmailToolStripMenuItem.Click += new System.EventHandler(this.menuEmailToolStripMenuItem_Click);
            // 
            // menuQuit
            // 
            this.menuQuit.Name = "menuQuit";
            resources.ApplyResources(this.menuQuit, "menuQuit");
            this.menuQuit.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            this.progressBar.Step = 1;
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            // 
            // labelPercent
            // 
            resources.ApplyResources(this.labelPercent, "labelPercent");
            this.labelPercent.Name = "labelPercent";
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.labelPercent);
            this.Controls.Add(this.label);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.notifyIconMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyIconMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuQuit;
        private System.Windows.Forms.ToolStripMenuItem menuChromiumProxy;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.Label labelPercent;
        private System.Windows.Forms.ToolStripMenuItem vpnStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuVpn;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem menuChromium;
        private System.Windows.Forms.ToolStripMenuItem menuMore;
        private System.Windows.Forms.ToolStripMenuItem menuAndroid;
        private System.Windows.Forms.ToolStripMenuItem menuGithub;
        private System.Windows.Forms.ToolStripMenuItem menuEmailToolStripMenuItem;
    }
}
