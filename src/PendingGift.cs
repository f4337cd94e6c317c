/*
 * Records for outgoing gifts: PendingGift keeps the target user, card counts and a timestamp in
 * the save, while PendingGiftItem pairs a gift id and an item id with a node path.
 */
using System;
using System.Collections.Generic;

public class PendingGift : ISerializable {
	public string GiftId;
	public string ItemId;
	public string TargetUser;
	public DateTime TimeStamp;
	public CardDictWrapper CardWrapper = new CardDictWrapper();
	
	public PendingGift() {
	}
	
	public Dictionary<string,int> Cards {
		get { return CardWrapper.Cards; }
	}
	
	/// <summary>
	/// The same calls serve reading and writing; results are ANDed, so any failed field makes the
	/// call return false, and the TimeStamp goes through the context like the other values.
	/// </summary>
	public bool Serialize( ISerializeContext ctx ) {
		bool ret = true;
		ret &= ctx.SerializeValue( "GiftId", ref GiftId );
		ret &= ctx.SerializeValue( "ItemId", ref ItemId );
		ret &= ctx.SerializeValue( "TargetUser", ref TargetUser );
		ret &= ctx.SerializeObject( "Cards", CardWrapper );
		ret &= ctx.SerializeValue( "TimeStamp", ref TimeStamp );
		return ret;
	}
	
	#region ISerializable implementation
	public string SerializedName {
		get { return "PendingGift"; }
	}
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	public bool CanSerializeOut {
		get { return true; }
	}
	#endregion
}

public class PendingGiftItem {
	public string GiftId;
	public string ItemId;
	public string Node;
}
