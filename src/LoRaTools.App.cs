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
    }
}
