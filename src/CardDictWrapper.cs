/*
 * Holds a card-name-to-count table and moves it through the ISerializable context. On output it
 * writes one named int per card; on input it rebuilds the table from the names the context
 * reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardDictWrapper : ISerializable {

    public Dictionary<string, int> Cards;

    public CardDictWrapper() {
        Cards = new Dictionary<string, int>();
    }

    public CardDictWrapper(Dictionary<CardInfo, int> inCards)
    {
        Cards = new Dictionary<string, int>();

        foreach (KeyValuePair<CardInfo, int> p in inCards) {
            // Keys by each card's name, so two cards sharing a name make Add throw.
            Cards.Add(p.Key.name, p.Value);
        }
    }

    public CardDictWrapper(Dictionary<string, int> inCards) {
        Cards = new Dictionary<string, int>(inCards);
    }

	public CardDictWrapper(Dictionary<string, object> inCards) {
		Cards = new Dictionary<string, int>();
		foreach (var p in inCards) {
			// Values must arrive boxed as long, so a boxed 3L becomes 3; any other boxed type
			// fails the unboxing cast.
			Cards[p.Key] = (int) (long) p.Value;
		}
	}
	
    public bool Serialize(ISerializeContext ctx) {
        bool b = true;

        if (ctx.SerializeMode == ESerializeMode.OUT) {
            foreach (KeyValuePair<string, int> p in Cards) {
                int tmpLu = p.Value;
                // The call sits before && b so every card is still written after an earlier
                // failure.
                b = ctx.SerializeValue<int>(p.Key, ref tmpLu) && b;
            }
        } else {                                    
            Cards.Clear();

            IList<string> vals;
            b = ctx.GetNames(out vals) && b;
            if (b) {
                foreach (string s in vals) {
                    int tmpLu = 1;
                    b = ctx.SerializeValue<int>(s, ref tmpLu) && b;

                    // An entry is stored even when its read failed, keeping 1 if the context left
                    // tmpLu untouched.
                    Cards[s] = tmpLu;
                }
            }
        }

        return b;
    }

    #region ISerializable implementation

    public string SerializedName {
        get {
            return "Cards";
        }
    }

    public bool SerializedDataMissingIsError {
        get {
            return true;
        }
    }

    public bool CanSerializeOut {
        get {
            return true;
        }
    }

    #endregion
}
