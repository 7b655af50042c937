namespace LoRa.Configure {
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        /// <summary>
        /// The constructor adds no setup of its own to Application.
        /// </summary>
        public App() {
        }
        
        /// <summary>
        /// Starts the program with its main window.
        /// </summary>
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.Run(new MainWindow());
        }
    }
}
