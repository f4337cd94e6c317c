using System;
using System.Collections.Generic;
using PriteRen.JabberStanza;

namespace PriteRen.Pubsub
{
	/// <summary>
	/// One published entry parsed from an item element with an entry child. Instances are updated
	/// in place by CopyFrom and flagged by SetDeleted rather than replaced.
	/// </summary>
	public class PubsubItem
	{
		/// <summary>
		/// Create an item from an existing element of type item
		/// </summary>
		internal PubsubItem(XMLElement fromElement, PubsubNode node)
		{
			if (fromElement.name != "item")
				throw new Exception("Bad item in PubsubItem");

			ID = fromElement.attributes["id"];
			parent = node;
			FinishConstructor(fromElement);

		}

		/// <summary>
		/// Alternate constructor specifying ID manually
		/// </summary>
		internal PubsubItem(XMLElement fromElement, string inID, PubsubNode node)
		{
			if (fromElement.name != "item")
				throw new Exception("Bad item in PubsubItem");

			ID = inID;
			parent = node;
			FinishConstructor(fromElement);
		}

		public delegate void ItemChangeDelegate(PubsubItem item);
		public event ItemChangeDelegate OnItemUpdate;
		public event ItemChangeDelegate OnItemRetract;

		public string ID { get; protected set; }
		public string fromNick { get; protected set; }
		public string fromUberId { get; protected set; }
		public string subject { get; protected set; }
		public string body { get; protected set; }
		public DateTime timestamp { get; protected set; }
		public XMLElement extra { get; protected set; }
		public PubsubNode parent { get; protected set; }
		public bool deleted { get; protected set; }


		internal static List<PubsubItem> GetItems(XMLElement fromElement, PubsubNode node)
		{
			List<PubsubItem> items = new List<PubsubItem>();

			var firstItem = fromElement.FindFirstChild("item", true);
			if (firstItem == null)
				return items;

			// When the first item has no parent, the search matched the root itself, so that
			// single element is the only item.
			var itemParent = firstItem.parent;
			if (itemParent == null)
			{
				// Only 1 item!
				items.Add(new PubsubItem(firstItem, node));
				return items;
			}

			// Only siblings of the first item found are collected. Items under other parents are
			// skipped.
			for (int i = 0; i < itemParent.children.Count; i++)
			{
				var element = itemParent.children[i];
				if (element.name == "item")
					items.Add(new PubsubItem(element, node));
			}

			return items;
		}

		// A reusable constructor chunk
		void FinishConstructor(XMLElement fromElement)
		{
			var entry = fromElement.FindFirstChild("entry", false);
			if (entry == null)
				throw new Exception("Missing entry element");

			// Any missing attribute or unparseable time is swallowed. Fields read before the
			// failure stay set and the rest keep their defaults, so partially filled items are
			// possible.
			try
			{
				body = entry.contentStr;
				subject = entry.attributes["subject"];
				timestamp = DateTime.Parse(entry.attributes["time"]).ToLocalTime();
				fromNick = entry.attributes["fromnick"];
				fromUberId = entry.attributes["fromUberId"];

				extra = entry.FindFirstChild("extra", false);
				// Get it out of the XML tree; we want to own it
				if (extra != null)
					extra.parent = null;
			}
			catch (Exception) { }
		}

		// Copy because we sometimes play a trick and end up creating a new PubsubItem always so we can avoid callbacks / it being a problem if the user
		// edits their own post
		internal void CopyFrom(PubsubItem other)
		{
			ID = other.ID;
			fromNick = other.fromNick;
			fromUberId = other.fromUberId;
			subject = other.subject;
			body = other.body;
			// deleted and the event subscribers are not copied, so listeners on this instance
			// survive the update.
			parent = other.parent;
			timestamp = other.timestamp;
			extra = other.extra;

			if (OnItemUpdate != null)
				OnItemUpdate(this);
		}

		internal void SetDeleted()
		{
			deleted = true;
			if (OnItemRetract != null)
				OnItemRetract(this);
		}
	}
}
