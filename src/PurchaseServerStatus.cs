/// <summary>
/// The game server's answer on a purchase receipt.
/// </summary>
public enum PurchaseServerStatus
{
    Unknown,
    Approved,
    DoesNotAllow,
    Timeout
}
