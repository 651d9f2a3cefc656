using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The column of menu buttons at the side of a dialog, built from the dialog's key.
    /// </summary>
    public class DialogMenu : Panel
    {
        #region Menu layout

        /// <summary>
        /// One row a button, in the order of each dialog's delegate list: dialog key, button key,
        /// caption, and the DomainData of its choices (comma separated; empty for a plain button).
        /// </summary>
        private static readonly string[,] Buttons =
        {
            { "EditVideo", "btnReturn", "Return", "" },
            { "EditVideo", "btnDelete", "Delete", "" },
            { "EditMusic", "btnReturn", "Return", "" },
            { "EditMusic", "btnViewBy", "View By", "Album,Artist,Genre" },
            { "EditMusic", "btnDelete", "Delete", "" },
            { "EditMusic", "btnEditArt", "Edit Art", "" },
            { "ChooseImage", "btnReturn", "Return", "" },
            { "ChooseImage", "btnGetParent", "Parent Folder", "" },
            { "ChooseImage", "btnSetImage", "Set Image", "" },
            { "ChooseImage", "btnMoveDown", "Open Folder", "" },
            { "SelectDrive", "btnReturn", "Return", "" },
            { "SelectDrive", "btnSelectDrive", "Select Drive", "" },
            { "PortableDrve", "btnReturn", "Return", "" },
            { "PortableDrve", "btnViewBy", "View By", "Album,Artist,Genre,Video" },
            { "PortableDrve", "btnAddToLibrary", "Add To Library", "" },
            { "PortableDrve", "btnAddToPortable", "Add To Portable", "" },
            { "PortableDrve", "btnSynchronise", "Synchronise", "" },
            { "PortableDrve", "btnDeleteSelected", "Delete Selected", "" },
            { "PortableDrve", "btnDeleteAll", "Delete All", "" },
            { "MaintainPlaylist", "btnHDMDisplayPlaylistLibrary", "Return", "" },
            { "MaintainPlaylist", "btnViewBy", "View By", "Album,Artist,Genre,Playlist" },
            { "MaintainPlaylist", "comboPlaylistName", "Select Playlist", "" },
            { "MaintainPlaylist", "btnDeletePlaylist", "Delete Playlist", "" },
            { "MaintainPlaylist", "btnAdd", "Add", "" },
            { "MaintainPlaylist", "btnRemove", "Remove", "" },
            { "MaintainPlaylist", "btnMove", "Move", "UP|1,DOWN|1" },
            { "MaintainPlaylist", "btnCancel", "Cancel Move", "" },
            { "MaintainPlaylist", "btnMovePosition", "Move Position", "" },
            { "SelectPlaylist", "btnReturn", "Return", "" },
            { "SelectPlaylist", "btnAddNewPlaylist", "Add New Playlist", "" },
            { "SelectPlaylist", "btnSelectPlayList", "Select Playlist", "" },
            { "SetLocation", "btnReturn", "Return", "" },
            { "SetLocation", "btnSetLocation", "Set Location", "" }
        };

        #endregion

        /// <summary>
        /// Builds the buttons of the dialog named by key; a dialog without buttons hides its menu.
        /// </summary>
        public DialogMenu(string key)
        {
            this.Dock = DockStyle.Right;
            this.Width = 210;
            this.BackColor = Color.SlateGray;
            for (int row = 0; row < Buttons.GetLength(0); row++)
            {
                if (Buttons[row, 0] != key)
                {
                    continue;
                }
                string[] choices = Buttons[row, 3].Length == 0 ? null : Buttons[row, 3].Split(',');
                MultiButton button = new MultiButton(Buttons[row, 1], Buttons[row, 2], choices);
                button.SetBounds(8, 8 + this.Controls.Count * 70, 194, 64);
                button.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.Controls.Add(button);
            }
            this.Visible = this.Controls.Count > 0;
        }

        /// <summary>
        /// The button of the given key; the key's case does not matter and there is only the main
        /// panel.
        /// </summary>
        public MultiButton GetButton(string panelKey, string buttonKey)
        {
            return this.GetButton(buttonKey);
        }

        public MultiButton GetButton(string buttonKey)
        {
            return (MultiButton)this.Controls[buttonKey];
        }

        /// <summary>
        /// Hands the n-th delegate to the n-th button.
        /// </summary>
        public void SetDelegates(ArrayList delegates)
        {
            for (int i = 0; i < delegates.Count && i < this.Controls.Count; i++)
            {
                ((MultiButton)this.Controls[i]).Handler = (Delegate)delegates[i];
            }
        }
    }
}
