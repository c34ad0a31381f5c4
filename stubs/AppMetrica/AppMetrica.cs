// Stand-in for the AppMetrica plugin for Unity (namespace AppMetricaBinding), written for this
// project; it is not its maker's code. The game only takes its instance, so that is all it holds.
namespace AppMetricaBinding
{
    public class AppMetrica
    {
        static AppMetrica instance;
        AppMetrica() { }

        public static AppMetrica Instance { get { return instance ?? (instance = new AppMetrica()); } }
    }
}
