/// <summary>
/// Immutable pair of ISO currency code and decimal amount, built from a store product's metadata.
/// </summary>
public class Price
{
    private string m_isoCurrencyCode;
    private decimal m_localizedPrice;

    public Price(string isoCurrencyCode, decimal localizedPrice)
    {
        m_isoCurrencyCode = isoCurrencyCode;
        m_localizedPrice = localizedPrice;
    }

    public string IsoCurrencyCode
    { get { return m_isoCurrencyCode; } }

    public decimal LocalizedPrice
    { get { return m_localizedPrice; } }

    public override string ToString()
    {
        return m_isoCurrencyCode + " " + m_localizedPrice;
    }

    /// <summary>
    /// Reads product.metadata directly, so a product without metadata throws here;
    /// FindAvailableProduct filters such products out.
    /// </summary>
    public static Price Get(Product product)
    {
        return new Price(product.metadata.isoCurrencyCode, product.metadata.localizedPrice);
    }
}
