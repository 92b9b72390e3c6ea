// What Silverlight's build generates from MainPage.xaml.
namespace SilverlightApplication1
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        internal System.Windows.Controls.StackPanel LayoutRoot;
        internal System.Windows.Controls.MediaElement mediaElementDeckA;
        internal System.Windows.Controls.MediaElement mediaElementDeckB;
        internal System.Windows.Controls.ListBox listBoxFolders;
        internal System.Windows.Controls.ListBox listBoxSongs;
        internal System.Windows.Controls.TextBlock textBlockTime;
        internal System.Windows.Controls.Slider sliderSeekBackground;
        internal System.Windows.Controls.Slider sliderSeek;
        internal System.Windows.Controls.Button buttonPrevious;
        internal System.Windows.Controls.Button buttonPlay;
        internal System.Windows.Controls.Button buttonStop;
        internal System.Windows.Controls.Button buttonNext;
        internal System.Windows.Controls.Slider sliderVolume;
        internal System.Windows.Controls.TextBlock textBlockm1;
        internal System.Windows.Controls.TextBlock textBlockm2;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SilverlightApplication1;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.StackPanel)(this.FindName("LayoutRoot")));
            this.mediaElementDeckA = ((System.Windows.Controls.MediaElement)(this.FindName("mediaElementDeckA")));
            this.mediaElementDeckB = ((System.Windows.Controls.MediaElement)(this.FindName("mediaElementDeckB")));
            this.listBoxFolders = ((System.Windows.Controls.ListBox)(this.FindName("listBoxFolders")));
            this.listBoxSongs = ((System.Windows.Controls.ListBox)(this.FindName("listBoxSongs")));
            this.textBlockTime = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockTime")));
            this.sliderSeekBackground = ((System.Windows.Controls.Slider)(this.FindName("sliderSeekBackground")));
            this.sliderSeek = ((System.Windows.Controls.Slider)(this.FindName("sliderSeek")));
            this.buttonPrevious = ((System.Windows.Controls.Button)(this.FindName("buttonPrevious")));
            this.buttonPlay = ((System.Windows.Controls.Button)(this.FindName("buttonPlay")));
            this.buttonStop = ((System.Windows.Controls.Button)(this.FindName("buttonStop")));
            this.buttonNext = ((System.Windows.Controls.Button)(this.FindName("buttonNext")));
            this.sliderVolume = ((System.Windows.Controls.Slider)(this.FindName("sliderVolume")));
            this.textBlockm1 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockm1")));
            this.textBlockm2 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockm2")));
        }
    }
}
