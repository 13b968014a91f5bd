/*
 * Hosts the dock as a borderless, dimmed strip along the bottom of the primary screen's working
 * area, with one 64-pixel picture box per item. The inner Dock object holds the items and the
 * settings. The form subscribes to its add and remove events before loading it: it creates a box
 * for each added item, and for each removed one it disposes the box and deletes the item's file.
 * Each box carries its DockItem in Tag, which the drag, hover and double-click handlers read back.
 * Files dropped on the form become items, and the tray menu settings are copied into the inner
 * Dock and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Dock.Properties;
using System.Drawing;

namespace Dock
{
    public partial class FormDock : Form
    {
        /// <summary>
        /// Number of 64-pixel slots across the working area, for example 1920 / 64 = 30; this count
        /// is passed to the Dock constructor.
        /// </summary>
        int maxVisibleDockItems;
        Dock innerDock;
        double opacityHover;
        double opacityDim;
        /// <summary>
        /// Set on mouse-down in any box and cleared on mouse-up; all boxes share this one flag.
        /// </summary>
        bool isDragging;
        /// <summary>
        /// Pointer position inside the pressed box at mouse-down, used as the grab offset while
        /// dragging.
        /// </summary>
        int currentX;
        int currentY;


        // contruttor
        public FormDock()
        {
            InitializeComponent();
            notifyIconDock.Text = Application.ProductName;
            
            maxVisibleDockItems = (Screen.PrimaryScreen.WorkingArea.Width / 64);
            innerDock = new Dock(maxVisibleDockItems);
            // Handlers are attached before Load so that any add or remove events Load raises
            // already reach them.
            innerDock.OnItemAdded += new EventHandler<DockItemEventArgs>(innerDock_OnItemAdded);
            innerDock.OnItemRemoved += new EventHandler<DockItemEventArgs>(innerDock_OnItemRemoved);
            innerDock.Load();

            // The menu checks, the tooltip's activity and TopMost follow the inner Dock's
            // settings, read after Load.
            this.menuDockShowPopup.Checked = innerDock.ShowPopupDescription;
            this.menuDockAlwaysOnTop.Checked = innerDock.AlwaysOnTop;
            this.toolTipImages.Active = innerDock.ShowPopupDescription;
            this.TopMost = innerDock.AlwaysOnTop;

            this.BackColor = Color.Black;
            this.opacityHover = 1.0;
            this.opacityDim = 0.7;
            // Dimmed to 0.7 at rest; hovering over a box raises the opacity to 1.0, and leaving it
            // restores 0.7.
            this.Opacity = this.opacityDim;

            this.Left = Screen.PrimaryScreen.WorkingArea.Left;
            // Height comes from the designer's 64-pixel client area on a borderless form, so the
            // strip sits flush with the bottom of the working area and then spans its full width.
            this.Top = Screen.PrimaryScreen.WorkingArea.Bottom - this.Height;
            this.Width = Screen.PrimaryScreen.WorkingArea.Width;
        }

        void innerDock_OnItemRemoved(object sender, DockItemEventArgs e)
        {
            // The box is found by the item in its Tag: box names can repeat after a removal.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is PictureBox)
                {
                    if (this.Controls[i].Tag == e.Item)
                    {
                        PictureBox _pb = (PictureBox)this.Controls[i];
                        // The box is taken out of Controls before disposal, and its image is
                        // disposed separately because it was created for this box.
                        this.Controls.RemoveAt(i);
                        _pb.Image.Dispose();
                        _pb.Dispose();
                        e.Item.Delete();
                    }
                }
            }
        }

        void innerDock_OnItemAdded(object sender, DockItemEventArgs e)
        {
            PictureBox pb = new PictureBox();
            // The default left edge is the slot index times 64, for example index 3 gives 192.
            pb.Left = e.Index * 64;
            pb.Top = 0;
            pb.Width = 64;
            pb.Height = 64;
            pb.Name = "picture" + (e.Item.Index - 1).ToString();
            pb.SizeMode = PictureBoxSizeMode.CenterImage;
            // Tag links the box to its item; removal, dragging and double-click all find the item
            // through it.
            pb.Tag = e.Item;

            pb.Click += new System.EventHandler(this.picBox_Click);
            pb.DoubleClick += new System.EventHandler(this.picBox_DoubleClick);
            pb.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picBox_MouseDown);
            pb.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picBox_MouseMove);
            pb.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picBox_MouseUp);
            pb.MouseHover += new EventHandler(picBox_MouseHover);
            pb.MouseLeave += new EventHandler(picBox_MouseLeave);

            Icon _icon;

            // A saved PositionX of 0 counts as unset, so an item placed at the far left takes its
            // slot position instead.
            if (e.Item.PositionX > 0)
            {
                pb.Left = e.Item.PositionX;
            }

            _icon = e.Item.GetLargeIcon();
            // A null icon means the file is missing; the bundled image keeps the box visible.
            if (_icon == null)
            {
                pb.Image = Properties.Resources.image_web_layout_32;
            }
            else
            {
                pb.Image = _icon.ToBitmap();
            }

            // Written back so that a slot-derived position is kept with the item.
            e.Item.PositionX = pb.Left;

            this.Controls.Add(pb);
            this.toolTipImages.SetToolTip(pb, e.Item.Tooltip);
        }


        #region Sovrascrittura PictureBox

        private void picBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (sender is PictureBox)
            {
                PictureBox _pb = (PictureBox)sender;
                this.isDragging = false;
                // Dragging a box more than 64 pixels above the dock's top removes its item;
                // otherwise the box snaps back into the strip.
                if (_pb.Top < -64)
                {
                    this.innerDock.Remove((DockItem)_pb.Tag);
                }
                else
                {
                    _pb.Top = 0;
                    if (_pb.Left < 0)
                    {
                        _pb.Left = 0;
                    }
                    // Left is clamped to the range 0 to width minus 64, for example a box dropped
                    // at 1900 on a 1920-pixel working area ends at 1856.
                    if (_pb.Left > Screen.PrimaryScreen.WorkingArea.Width - _pb.Width)
                    {
                        _pb.Left = Screen.PrimaryScreen.WorkingArea.Width - _pb.Width;
                    }
                    ((DockItem)_pb.Tag).PositionX = _pb.Left;
                    
                    // Each accepted move is saved through the inner Dock, not only when the form
                    // closes.
                    this.innerDock.BackgroundSave();
                }
            }
        }

        private void picBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                if (sender is PictureBox)
                {
                    PictureBox _pb = (PictureBox)sender;
                    if (_pb.Tag is DockItem)
                    {
                        DockItem _item = (DockItem)_pb.Tag;
                        // e.X and e.Y are relative to the box, which moves with the pointer, so
                        // their offset from the grab point is the step to apply. For example, a
                        // box grabbed at (10, 10) with the pointer now at (15, 8) moves 5 right
                        // and 2 up.
                        _pb.Top = _pb.Top + (e.Y - this.currentY);
                        _pb.Left = _pb.Left + (e.X - this.currentX);
                        _item.PositionX = _pb.Left;
                    }
                }
            }
        }

        /// <summary>
        /// Any mouse button starts a drag.
        /// </summary>
        private void picBox_MouseDown(object sender, MouseEventArgs e)
        {
            this.isDragging = true;
            this.currentX = e.X;
            this.currentY = e.Y;
        }

        private void picBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
                PictureBox pb = (PictureBox)sender;
                pb.DoDragDrop(pb, DragDropEffects.All);
            }
        }

        private void picBox_MouseLeave(object sender, EventArgs e)
        {
            if (sender is PictureBox)
            {
                this.Opacity = this.opacityDim;
                PictureBox _pb = (PictureBox)sender;
                _pb.SizeMode = PictureBoxSizeMode.CenterImage;
            }
        }

        private void picBox_MouseHover(object sender, EventArgs e)
        {
            if (sender is PictureBox)
            {
                // CenterImage shows the icon at its own size inside the 64-pixel box; StretchImage
                // enlarges it to fill the box while it is hovered.
                this.Opacity = this.opacityHover;
                PictureBox _pb = (PictureBox)sender;
                _pb.SizeMode = PictureBoxSizeMode.StretchImage;
            }
        }

        private void picBox_Click(object sender, EventArgs e)
        {

        }

        private void picBox_DoubleClick(object sender, EventArgs e)
        {
            if (sender is PictureBox)
            {
                PictureBox _pb = (PictureBox)sender;
                if (_pb.Tag is DockItem)
                {
                    DockItem _item = (DockItem)_pb.Tag;
                    try
                    {
                        // Only FileNotFoundException is handled here; other exceptions from
                        // starting the process go to the application's thread exception handler.
                        _item.Open();
                    }
                    catch (FileNotFoundException fe)
                    {
                        MessageBox.Show(fe.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        #endregion

        private void FormDock_Load(object sender, EventArgs e)
        {

        }

        private void FormDock_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click on the strip itself opens the tray icon's menu at the click point.
                this.contextMenuStripDock.Show(this, e.Location);
            }
        }

        private void FormDock_DragDrop(object sender, DragEventArgs e)
        {
            // DragEnter accepts only file drops, so the data here is the list of dropped paths.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            foreach (string file in files)
            {
                // IsFull is checked for each file, so the message can appear once for every file
                // that is not added.
                if (!this.innerDock.IsFull)
                {
                    // DragEventArgs.X is a screen coordinate, so the form's Left is taken off it.
                    // Count is taken before Add, so it is the new item's index.
                    this.innerDock.Add(DockItem.Create(this.innerDock.Count, file,e.X - this.Left));
                }
                else
                {
                    MessageBox.Show("The dock is full, no further icons can be added", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void FormDock_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }


        private void menuDockExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // form closure
        private void FormDock_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The menu states are copied into the inner Dock before Save so that both settings
            // persist.
            this.innerDock.AlwaysOnTop = this.menuDockAlwaysOnTop.Checked;
            this.innerDock.ShowPopupDescription = this.menuDockShowPopup.Checked;
            this.innerDock.Save();
            // Disposing the tray icon removes it from the notification area as the form closes.
            this.notifyIconDock.Dispose();
        }

        // com azionadi tasto dx on Always On Top
        private void menuDockAlwaysOnTop_Click(object sender, EventArgs e)
        {
            // CheckOnClick is not set in the designer, so the check mark and TopMost are toggled
            // here by hand.
            if (this.menuDockAlwaysOnTop.Checked)
            {
                this.menuDockAlwaysOnTop.Checked = false;
                this.TopMost = false;
            }
            else
            {
                this.menuDockAlwaysOnTop.Checked = true;
                this.TopMost = true;
            }
            // The inner Dock is updated at once, not only when the form closes.
            this.innerDock.AlwaysOnTop = this.menuDockAlwaysOnTop.Checked;
        }

        private void FormDock_MouseMove(object sender, MouseEventArgs e)
        {

        }

        private void menuDockShowPopup_Click(object sender, EventArgs e)
        {
            // The tooltip's Active flag is toggled together with the check; an inactive tooltip
            // stays attached to the boxes but does not show.
            if (this.menuDockShowPopup.Checked)
            {
                this.menuDockShowPopup.Checked = false;
                this.toolTipImages.Active = false;
            }
            else
            {
                this.menuDockShowPopup.Checked = true;
                this.toolTipImages.Active = true;
            }
            this.innerDock.ShowPopupDescription = this.menuDockShowPopup.Checked;
        }
    }
}
