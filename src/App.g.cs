// What Silverlight's build generates from App.xaml.
namespace SilverlightApplication1
{
    public partial class App : System.Windows.Application
    {
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SilverlightApplication1;component/App.xaml", System.UriKind.Relative));
        }
    }
}
