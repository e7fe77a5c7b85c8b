namespace PhoenixUpdater {
    public partial class App {
    }
}
