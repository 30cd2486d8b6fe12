using System.Windows;

namespace SkypeHistoryExporter {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
