using System;

namespace AlveTra.Utility
{
    /// <summary>The host's dialog asking an inactive user whether to stay in the collaboration session; it closes the session after some seconds.</summary>
    public interface ITaskUpdateAutoCloseSessionDialog
    {
        void Initalize(int seconds);
        void SetActionOnYes(Action onYes);
        void SetActionOnNo(Action onNo);
        void ShowDialog();
        void CloseDialog();
    }
}
