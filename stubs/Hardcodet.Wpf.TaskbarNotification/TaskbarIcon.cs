// Stand-in for the Hardcodet.Wpf.TaskbarNotification assembly, which no registry serves.
// Its TaskbarIcon is H.NotifyIcon's TaskbarIcon (a fork with the same API) and adds only
// what RalbeTo calls under the original names.
using System.Windows;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Symbol of a standard balloon tip.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// The tray icon that shows the given balloon or popup, as this type.
        /// </summary>
        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element) as TaskbarIcon;
        }

        /// <summary>
        /// Shows a standard balloon tip with a title, a text and a symbol.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            NotificationIcon objIcon = NotificationIcon.None;
            switch (symbol)
            {
                case BalloonIcon.Info: objIcon = NotificationIcon.Info; break;
                case BalloonIcon.Warning: objIcon = NotificationIcon.Warning; break;
                case BalloonIcon.Error: objIcon = NotificationIcon.Error; break;
            }
            ShowNotification(title, message, objIcon);
        }
    }
}
