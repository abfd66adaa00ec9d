namespace Bleep_o_tron
{
    /// <summary>
    /// Represents the entry point for the application and defines the main application window.
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
