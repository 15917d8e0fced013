namespace Quararel.Maui.Resources
{
    public partial class DefaultStyles : ResourceDictionary
    {
        public DefaultStyles()
        {
            // Loads the XAML-declared styles; without this call the dictionary stays empty.
            InitializeComponent();
        }

        /// <summary>
        /// Built once per process; every consumer shares this same dictionary and sees its changes.
        /// </summary>
        public static DefaultStyles SharedInstance { get; } = new DefaultStyles();
    }
}
