using UnityEngine;

/// <summary>
/// The game's outside services in one place: the store, the sign-in service (Facebook, ready after
/// Initialize), the game server's database and the connection to it, and whether the internet is
/// reachable.
/// </summary>
public class Integration
{
    private static Integration _instance;

    public static Integration Instance
    {
        get
        {
            if (_instance == null)
                _instance = new Integration();
            return _instance;
        }
    }

    public IntegrationStore Store { get; private set; }

    public IntegrationFacebook Facebook { get; private set; }

    public IntegrationDB DB { get; private set; }

    public IntegrationClient Client { get; private set; }

    public bool InternetAvailable { get; private set; }

    private Integration()
    {
        Client = new IntegrationClient();
        DB = new IntegrationDB();
        Store = new IntegrationStore();
    }

    public void Initialize()
    {
        Facebook = new IntegrationFacebook();
        CheckInternet();
        Client.Connect();
        Store.Initialize();
    }

    public void CheckInternet()
    {
        InternetAvailable = Application.internetReachability != NetworkReachability.NotReachable;
    }
}
