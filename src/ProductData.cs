/// <summary>
/// A store product as analytics reports it; category is "Reef" or "Subscription".
/// </summary>
public class ProductData
{
    public string productId;
    public string category;
    public Price price;
}
