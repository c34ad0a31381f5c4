// Stand-in for Unity IAP's extension namespace (UnityEngine.Purchasing.Extension), written for this
// project; it is not Unity's code. It holds the purchasing-module type that ConfigurationBuilder
// takes.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}
