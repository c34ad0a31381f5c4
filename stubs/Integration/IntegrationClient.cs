// Stand-in for the connection to the game's own server behind Integration.Instance.Client, written
// for this project; it is not the server's client. The server is local and always reachable. It
// checks purchase receipts by refusing them (OnBuyFail) unless a test has set PurchasesApproved.
using System;
using UnityEngine;

public class IntegrationClient
{
    /// <summary>
    /// The player's id on the server, made once and kept in PlayerPrefs as "ClientGUID".
    /// </summary>
    public string ClientGUID { get; private set; }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// Set only by a test: the server then approves every receipt.
    /// </summary>
    public bool PurchasesApproved { get; set; }

    public event Action OnBuySuccess;

    public event Action OnBuyFail;

    public IntegrationClient()
    {
        ClientGUID = PlayerPrefs.GetString("ClientGUID", string.Empty);
        if (ClientGUID.Length == 0)
        {
            ClientGUID = Guid.NewGuid().ToString();
            PlayerPrefs.SetString("ClientGUID", ClientGUID);
            PlayerPrefs.Save();
        }
    }

    public void Connect()
    {
        IsConnected = true;
    }

    public void ValidatePurchase(string receipt)
    {
        if (PurchasesApproved)
        {
            if (OnBuySuccess != null)
                OnBuySuccess();
        }
        else if (OnBuyFail != null)
        {
            OnBuyFail();
        }
    }
}
