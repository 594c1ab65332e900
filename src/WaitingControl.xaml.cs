/*
 * Plays the WaitingStoryboard resource on MainCanvas only while the control is visible, starting
 * it when shown and stopping it when hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.HelpViewer.Controls
{
    /// <summary>
    /// Interaction logic for WaitingControl.xaml
    /// </summary>
    public partial class WaitingControl : UserControl
    {
        public WaitingControl()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            var story = (System.Windows.Media.Animation.Storyboard)this.Resources["WaitingStoryboard"];
            if (isVisible)
            {
                // Begins with isControllable set to true, which the later Stop call on MainCanvas
                // needs in order to halt it.
                story.Begin(MainCanvas, true);
            }
            else
            {
                story.Stop(MainCanvas);
            }

        }
    }
}
