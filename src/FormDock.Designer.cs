namespace Dock {
    partial class FormDock {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDock));
            this.toolTipImages = new System.Windows.Forms.ToolTip(this.components);
            this.notifyIconDock = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStripDock = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuDockShowPopup = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDockAlwaysOnTop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuDockExit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripDock.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTipImages
            // 
            this.toolTipImages.IsBalloon = true;
            // 
            // notifyIconDock
            // 
            this.notifyIconDock.ContextMenuStrip = this.contextMenuStripDock;
            this.notifyIconDock.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconDock.Icon")));
            this.notifyIconDock.Text = "Dock";
            this.notifyIconDock.Visible = true;
            // 
            // contextMenuStripDock
            // 
            this.contextMenuStripDock.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuDockShowPopup,
            this.menuDockAlwaysOnTop,
            this.toolStripMenuItem1,
            this.menuDockExit});
            this.contextMenuStripDock.Name = "contextMenuStripDock";
            this.contextMenuStripDock.Size = new System.Drawing.Size(204, 76);
            // 
            // menuDockShowPopup
            // 
            this.menuDockShowPopup.Checked = true;
            this.menuDockShowPopup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuDockShowPopup.Name = "menuDockShowPopup";
            this.menuDockShowPopup.Size = new System.Drawing.Size(203, 22);
            this.menuDockShowPopup.Text = "Show popup description";
            this.menuDockShowPopup.Click += new System.EventHandler(this.menuDockShowPopup_Click);
            // 
            // menuDockAlwaysOnTop
            // 
            this.menuDockAlwaysOnTop.Checked = true;
            this.menuDockAlwaysOnTop.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuDockAlwaysOnTop.Name = "menuDockAlwaysOnTop";
            this.menuDockAlwaysOnTop.Size = new System.Drawing.Size(203, 22);
            this.menuDockAlwaysOnTop.Text = "Always on top";
            this.menuDockAlwaysOnTop.Click += new System.EventHandler(this.menuDockAlwaysOnTop_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(200, 6);
            // 
            // menuDockExit
            // 
            this.menuDockExit.Name = "menuDockExit";
            this.menuDockExit.Size = new System.Drawing.Size(203, 22);
            this.menuDockExit.Text = "E&xit";
            this.menuDockExit.Click += new System.EventHandler(this.menuDockExit_Click);
            // 
            // FormDock
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(137, 64);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDock";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Windows Dock";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormDock_Load);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.FormDock_MouseClick);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormDock_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormDock_DragEnter);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDock_FormClosing);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormDock_MouseMove);
            this.contextMenuStripDock.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolTip toolTipImages;
        private System.Windows.Forms.NotifyIcon notifyIconDock;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripDock;
        private System.Windows.Forms.ToolStripMenuItem menuDockExit;
        private System.Windows.Forms.ToolStripMenuItem menuDockAlwaysOnTop;
        private System.Windows.Forms.ToolStripMenuItem menuDockShowPopup;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
    }
}
