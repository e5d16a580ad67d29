/// <summary>
/// Plain data record for one store item: display and pricing fields, a type, and the values that go
/// with that type.
/// </summary>
public class InAppProduct
{
	public enum InAppType
	{
		Gems = 0,
		Character,
		Pack
	}

	public string name;
	public string platformSpecificMeta;
	public float price;
	public string currencyCode;
	public string currencySymbol;
	public InAppType inAppType;
	public string characterName;
	public int inAppValue;
	public string packName;
}
