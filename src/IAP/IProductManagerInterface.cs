/*
 * Declares the in-app purchase contract: Init with product ids, RequestPurchase, and
 * OnPurchaseComplete reporting success, product id and a message.
 */
namespace IAP {
    public delegate void OnPurchaseCompleteDelegate(bool succeeded, string productId, string message);
    public interface IProductManager
    {
        event OnPurchaseCompleteDelegate OnPurchaseComplete;

        bool IsReady
        {
            get;
        }
        void Init(string[] productIds);
        void RequestPurchase(string productId);
        string GetProductName(string productId);
        string GetProductDesc(string productId);
        string GetProductPrice(string productId);
    }
}
