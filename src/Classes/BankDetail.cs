/*
 * Holds one bank account or card of an entity as plain settable properties with no behaviour.
 * Apart from the int ID and the IsActive flag, every value is a string, including card data,
 * routing codes and the expiration date, so nothing here parses or checks a format.
 */
namespace ElreDor.Classes
{
    /// <summary>
    /// A bank account or card of an entity, kept in session while a page edits it.
    /// </summary>
    public class BankDetail
    {
        public int ID { get; set; }
        public string Country { get; set; }
        public string AccountType { get; set; }
        public string BankName { get; set; }
        public string AccountHolderName { get; set; }
        public string AccountNumber { get; set; }
        public string CreditDebitCardNumber { get; set; }
        public string ACHRoutingNumber { get; set; }
        public string WireRoutingNumber { get; set; }
        public string SWIFTCode { get; set; }
        public string OtherTransferCode { get; set; }
        public string CVV { get; set; }
        public string Other { get; set; }
        public string ExpirationDate { get; set; }
        public string BankUserName { get; set; }
        public string BankPassword { get; set; }
        public bool IsActive { get; set; }
    }
}
