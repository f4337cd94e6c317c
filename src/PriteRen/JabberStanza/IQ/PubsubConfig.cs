/*
 * Builds the XMPP publish-subscribe node configuration element and the IQ that carries it. The
 * public fields hold the desired settings, but nothing reaches the XML until CreateAllFields turns
 * them into a data form. So fields must be set before that call, and changed values need another
 * call. CreateIQ wraps a new instance inside the pubsub element of a fresh IQ and returns the IQ,
 * leaving the config reachable only through the IQ's children.
 */
namespace PriteRen.JabberStanza.IQ
{
    public class PubsubConfig : XMLElement
    {
        /// <summary>
        /// Enum names are lowercased into the form values, so their spelling is what goes on the
        /// wire; for example, WHITELIST becomes whitelist.
        /// </summary>
        public enum ENodeAccessModel
        {
            WHITELIST,
            OPEN
        }

        public enum ENodePublishModel
        {
            PUBLISHERS,
            SUBSCRIBERS,
            OPEN
        }

        public bool bNotifyConfig;
        public bool bNotifyDelete;
        public bool bNotifyRetract;
        public bool bNotifySubscribe;
        public ENodeAccessModel eAccessModel;
        public bool bPurgeOffline;
        public bool bSendLastPublishedItem;
        public bool bPresenceBasedDelivery;
        public string friendlyName = "defaultname";
        public bool bDeliverNotifications = true;
        public bool bDeliverPayloads = true;
        public bool bPersistItems = true;
        public int nMaxItems = 10;
        /// <summary>
        /// 604800 seconds equals seven days.
        /// </summary>
        public int nItemExpireSeconds = 604800;
        public bool bAllowSubscriptions = true;
        public ENodePublishModel ePublishModel = ENodePublishModel.SUBSCRIBERS;
        public int nMaxPayloadSize = 1028;
        public string sNotificationType = "headline";

        public XForm formContainer { get; protected set; }

        /// <summary>
        /// The constructor already adds an empty form, so the element serializes with one even if
        /// CreateAllFields is never called.
        /// </summary>
        public PubsubConfig(Pubsub parent, string nodePath, JID fromjid) : base(parent)
        {
            name = "configure";
            attributes["node"] = nodePath;
            attributes["jid"] = fromjid.rawJid;
            // The cast yields the XForm because AddChild returns its argument.
            formContainer = AddChild(new XForm(this)) as XForm;
        }

        public static IQ CreateIQ(iqtype type, string node, JID fromjid, JID tojid)
        {
            IQ iq = Pubsub.CreateIQ(type, "pubsub_config");
            iq.attributes["from"] = fromjid.rawJid;
            iq.attributes["to"] = tojid.rawJid;
            // This search is not recursive, so the pubsub element must be a direct child of the
            // IQ.
            Pubsub pubsub = iq.FindFirstChild("pubsub", false) as Pubsub;
            pubsub.AddChild(new PubsubConfig(pubsub, node, fromjid));
            return iq;
        }

        public void CreateAllFields()
        {
            // Replaces the old form first, so each call leaves one set of fields.
            RemoveAllChildren();
            formContainer = AddChild(new XForm(this)) as XForm;
            // FORM_TYPE is marked hidden and identifies the form as a node configuration; every
            // other field here is created without a type attribute.
            formContainer.CreateField("FORM_TYPE", "hidden", "http://jabber.org/protocol/pubsub#node_config");
            formContainer.CreateField("pubsub#title", friendlyName);
            // Boolean settings are written as "1" or "0".
            formContainer.CreateField("pubsub#deliver_notifications", bDeliverNotifications ? "1" : "0");
            formContainer.CreateField("pubsub#deliver_payloads", bDeliverPayloads ? "1" : "0");
            formContainer.CreateField("pubsub#notify_config", bNotifyConfig ? "1" : "0");
            formContainer.CreateField("pubsub#notify_delete", bNotifyDelete ? "1" : "0");
            formContainer.CreateField("pubsub#notify_retract", bNotifyRetract ? "1" : "0");
            formContainer.CreateField("pubsub#notify_sub", bNotifySubscribe ? "1" : "0");
            formContainer.CreateField("pubsub#persist_items", bPersistItems ? "1" : "0");
            formContainer.CreateField("pubsub#max_items", nMaxItems.ToString());
            formContainer.CreateField("pubsub#item_expire", nItemExpireSeconds.ToString());
            formContainer.CreateField("pubsub#subscribe", bAllowSubscriptions ? "1" : "0");
            formContainer.CreateField("pubsub#access_model", eAccessModel.ToString().ToLowerInvariant());
            formContainer.CreateField("pubsub#publish_model", ePublishModel.ToString().ToLowerInvariant());
            formContainer.CreateField("pubsub#purge_offline", bPurgeOffline ? "1" : "0");
            formContainer.CreateField("pubsub#max_payload_size", nMaxPayloadSize.ToString());
            // This setting is not boolean on the wire: true maps to on_sub_and_presence and false
            // maps to never.
            formContainer.CreateField("pubsub#send_last_published_item", bSendLastPublishedItem ? "on_sub_and_presence" : "never");
            formContainer.CreateField("pubsub#presence_based_delivery", bPresenceBasedDelivery ? "1" : "0");
            formContainer.CreateField("pubsub#notification_type", sNotificationType);
        }
    }
}
