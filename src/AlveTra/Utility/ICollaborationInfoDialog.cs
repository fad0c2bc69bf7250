using System;

namespace AlveTra.Utility
{
    /// <summary>The host's dialog shown while a collaboration session connects, or why it could not (with a Connect button to try again).</summary>
    public interface ICollaborationInfoDialog
    {
        bool ConnectIsShown { get; set; }
        void SetMainText(string text);
        void SetActionOnConnect(Action onConnect);
        void SetActionOnCancel(Action onCancel);
        void ShowDialogNonBlocking();
        void CloseDialog();
    }
}
