/// <summary>
/// Plain record pairing a gift id and an item id with a user name.
/// </summary>
public class GiftNotice {
	public string GiftId;
	public string ItemId;
	public string UserName;
}
