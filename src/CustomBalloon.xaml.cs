/*
 * Custom balloon content for a Hardcodet TaskbarIcon, with title and text as dependency properties
 * for XAML binding and an icon converted from GDI to a WPF image. It stays open while the mouse is
 * over it, closes when the close image is clicked, and finishes by closing its parent Popup once
 * the fade-out completes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Web;

using Hardcodet.Wpf.TaskbarNotification;
using System.DirectoryServices;

namespace RalbeTo
{
    public partial class CustomBalloon : UserControl
    {
        public static readonly DependencyProperty BalloonTitleProperty =
            DependencyProperty.Register("BalloonTitle", typeof(string), typeof(CustomBalloon),
                new FrameworkPropertyMetadata(""));
        
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(CustomBalloon),
                new FrameworkPropertyMetadata(""));

        private bool isClosing;

        private System.Drawing.Icon icon;

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomBalloon()
        {
            InitializeComponent();
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
            
        }

        public string BalloonTitle
        {
            get { return (string)GetValue(BalloonTitleProperty); }
            set { SetValue(BalloonTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the displayed text.
        /// </summary>
        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set {
                SetValue(BalloonTextProperty, value);
            }
        }

        public Icon BalloonIcon
        {
            set
            {
                icon = value;

                // The GDI icon is saved as PNG into a memory stream because a WPF Image needs an
                // ImageSource; a null value throws here.
                System.Drawing.Image tempImage = icon.ToBitmap();
                MemoryStream MyMemoryStream = new MemoryStream();
                tempImage.Save(MyMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
                tempImage.Dispose();

                System.Windows.Media.Imaging.BitmapImage MyBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                MyBitmapImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream is not read again
                // later.
                MyBitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                MyBitmapImage.StreamSource = MyMemoryStream;
                MyBitmapImage.EndInit();

                Icon.Source = MyBitmapImage;
            }
            get
            {
                return icon;
            }

        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops TaskbarIcon from closing the popup itself; isClosing
            // then stops mouse-over from resetting the close timer.
            e.Handled = true;
            isClosing = true;           
        }

        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            // GetParentTaskbarIcon returns null unless a TaskbarIcon showed the balloon, so this
            // handler needs that host.
            tb.CloseBalloon();
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isClosing) return;
            //the tray icon assigned this attached property to simplify access
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The cast throws unless the balloon's direct parent is a Popup, as it is when
            // TaskbarIcon shows a custom balloon.
            System.Windows.Controls.Primitives.Popup pp = (System.Windows.Controls.Primitives.Popup)this.Parent;
            pp.IsOpen = false;
        }
    }
}
