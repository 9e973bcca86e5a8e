using System;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;
using Overlay;

namespace Dialogs
{
    /// <summary>
    /// One job tile of JobMenuForm. It shows frame Frame of the job tile set, selects its job when
    /// clicked, and is dragged onto another tile (or a page button) to move its job there; the drag
    /// carries Position, the job's index in the form's Jobs list.
    /// </summary>
    public class ReorderableTile : UserControl
    {
        public int Position { get; set; }

        /// <summary>0 shows no image.</summary>
        public int Frame { get; set; }

        private readonly PictureBox picture;
        private Point pressPoint;
        private bool pressed;

        public ReorderableTile()
        {
            picture = new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            Controls.Add(picture);
            // The picture fills the tile, so it is the control that takes the mouse and the drop.
            picture.AllowDrop = true;
            picture.MouseDown += OnTileMouseDown;
            picture.MouseMove += OnTileMouseMove;
            picture.MouseUp += OnTileMouseUp;
            picture.DragEnter += OnTileDragEnter;
            picture.DragDrop += OnTileDragDrop;
        }

        public void RefreshImage()
        {
            if (Frame <= 0)
            {
                picture.Image = null;
                return;
            }
            try
            {
                ResourceLoader.GetTileSet(StringTable.JobTileSetFile(), 0).GetFrame(0, Frame).DisplayIn(picture);
            }
            catch
            {
                picture.Image = null;
            }
        }

        private void OnTileMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            pressed = true;
            pressPoint = e.Location;
        }

        /// <summary>
        /// A press becomes a drag once the pointer leaves the system drag rectangle; a plain click
        /// only selects.
        /// </summary>
        private void OnTileMouseMove(object sender, MouseEventArgs e)
        {
            if (!pressed || e.Button != MouseButtons.Left) return;
            Size dragSize = SystemInformation.DragSize;
            if (Math.Abs(e.X - pressPoint.X) <= dragSize.Width / 2 && Math.Abs(e.Y - pressPoint.Y) <= dragSize.Height / 2) return;
            pressed = false;
            DoDragDrop(Position, DragDropEffects.Move);
        }

        private void OnTileMouseUp(object sender, MouseEventArgs e)
        {
            if (!pressed) return;
            pressed = false;
            if (FindForm() is JobMenuForm menu)
            {
                menu.SelectedIndex = Position;
                menu.ShowSelectedJob();
            }
        }

        private void OnTileDragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.Data != null && e.Data.GetDataPresent(typeof(int))
                ? DragDropEffects.Move
                : DragDropEffects.None;
        }

        private void OnTileDragDrop(object sender, DragEventArgs e)
        {
            if (e.Data == null || !e.Data.GetDataPresent(typeof(int))) return;
            if (FindForm() is JobMenuForm menu)
            {
                menu.MoveJob((int)e.Data.GetData(typeof(int)), Position);
            }
        }
    }
}
