using System;

/// <summary>
/// A paid store transaction.
/// </summary>
public class TransactionData
{
    public string transactionId;
    public ProductData product;
    public DateTime purchaseDate;
}
