// Stand-in for Unity IAP (UnityEngine.Purchasing): so far only the types with no behaviour; the store comes with the purchase work.
namespace UnityEngine.Purchasing {
    public enum PurchaseProcessingResult { Complete, Pending }
}

namespace UnityEngine.Purchasing.Security {
    public class IAPSecurityException : System.Exception {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }
}
