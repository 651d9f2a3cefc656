using System;

namespace Torrimex.Obdatra.Common.UI
{
    #region Keys and states

    /// <summary>
    /// The state of a menu button. Normal, Enabled and MustClear can be pressed; Disabled,
    /// Selected (greyed out) and PreEvent cannot.
    /// </summary>
    public enum ButtonState
    {
        Normal,
        Enabled,
        Disabled,
        Selected,
        MustClear,
        PreEvent
    }

    /// <summary>
    /// Panel keys of a dialog menu.
    /// </summary>
    public static class PanelButtonsKeys
    {
        public const string MainPanel = "MainPanel";
    }

    /// <summary>
    /// Button keys shared by several menus.
    /// </summary>
    public static class SkinButtonKeys
    {
        public const string btnDelete = "btnDelete";
        public const string btnViewBy = "btnViewBy";
        public const string btnEditArt = "btnEditArt";
    }

    /// <summary>
    /// Actions named when the controller asks for another dialog.
    /// </summary>
    public static class InternalCommand
    {
        public const string ReturnFromModifyMusic = "ReturnFromModifyMusic";
        public const string ShowImages = "ShowImages";
    }

    #endregion

    #region Event arguments and delegates

    /// <summary>
    /// The data a menu button hands to its handler.
    /// </summary>
    public class EventTemplate
    {
        private string _domainData;

        public EventTemplate(string domainData)
        {
            this._domainData = domainData;
        }

        /// <summary>
        /// The chosen choice's data (e.g. "Album" or "UP|1"); for a plain button its key.
        /// </summary>
        public string DomainData { get { return this._domainData; } }
    }

    public class MultiChangedEventArgs : EventArgs
    {
        private EventTemplate _eventTemplate;

        public MultiChangedEventArgs(string domainData)
        {
            this._eventTemplate = new EventTemplate(domainData);
        }

        public EventTemplate EventTemplate { get { return this._eventTemplate; } }
    }

    public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

    public delegate void MultiClickedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A tree node was clicked; the dialog's tree says what is now selected.
    /// </summary>
    public class NodeClickedEventArgs : EventArgs
    {
    }

    public delegate void NodeClicked(object sender, NodeClickedEventArgs e);

    public class GridRowSelectedEventArgs : EventArgs
    {
        private int _numRowsSelected;

        public GridRowSelectedEventArgs(int numRowsSelected)
        {
            this._numRowsSelected = numRowsSelected;
        }

        public int NumRowsSelected { get { return this._numRowsSelected; } }
    }

    public delegate void GridRowClickedEventHandler(object sender, GridRowSelectedEventArgs e);

    public class NavTextboxContentChangedArgs : EventArgs
    {
        private string _newContent;

        public NavTextboxContentChangedArgs(string newContent)
        {
            this._newContent = newContent;
        }

        public string NewContent { get { return this._newContent; } }
    }

    public delegate void NavTextboxContentChangedEventHandler(object sender, NavTextboxContentChangedArgs e);

    /// <summary>
    /// The answer to a message: Confirmed is true for the top button; Response is the pressed
    /// button's text.
    /// </summary>
    public class NavMessageResponseEventArgs : EventArgs
    {
        private bool _confirmed;
        private string _response;

        public NavMessageResponseEventArgs(bool confirmed, string response)
        {
            this._confirmed = confirmed;
            this._response = response;
        }

        public bool Confirmed { get { return this._confirmed; } }

        public string Response { get { return this._response; } }
    }

    public delegate void NavMessageResponseDelegate(object sender, NavMessageResponseEventArgs e);

    #endregion
}
