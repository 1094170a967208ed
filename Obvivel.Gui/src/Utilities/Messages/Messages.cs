using System.Windows.Data;

namespace Obvivel.Gui.Utilities.Messages
{
    /// <summary>
    /// MainView hands its walls CollectionViewSource to MainViewModel, which attaches the filters.
    /// </summary>
    public class ViewCollectionViewSourceMessageToken
    {
        public CollectionViewSource DataSource { get; set; }
    }

    /// <summary>
    /// Sent by ServiceDispatcher while background work runs.
    /// </summary>
    public class IsBusyMessage
    {
        public bool IsBusy { get; set; }
    }

    /// <summary>
    /// Asks MainViewModel to show the "What's new" window.
    /// </summary>
    public class OpenWhatsNewMessage
    {
    }

    /// <summary>
    /// The options are cancelled or reset: the option view models reload the saved values.
    /// </summary>
    public class ResetOptionsMessage
    {
    }

    /// <summary>
    /// The options are saved: the option view models write their values.
    /// </summary>
    public class SaveOptionsMessage
    {
    }

    /// <summary>
    /// The options are saved: GeneralViewModel writes the general settings.
    /// </summary>
    public class SaveGeneralSettingsMessage
    {
    }

    /// <summary>
    /// Closes the options window.
    /// </summary>
    public class CloseOptionsWindowMessage
    {
    }
}
