// Stand-in for the game's HTTP server: catalogue, inventory, coupons and carts paid from virtual currency (real money always refused), title data, events and feedback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // UberNet.ETransactionStatus values.
        const int CreateCart = 0, Init = 1, Succeeded = 3, FailedByProvider = 4;

        void ShopRoutes()
        {
            On("/gameclient/purchasableitems", r =>
            {
                Login(r);
                return new JsonObject { ["Catalog"] = r.B("CatalogVersion") == CatalogVersion ? Catalog["Catalog"].DeepClone() : new JsonArray() };
            });
            On("/gameclient/userinventory", r => new JsonObject { ["Inventory"] = Arr(Login(r).Inventory.Select(i => (JsonNode)ItemJson(i))) });
            On("/gameclient/consumeitem", r =>
            {
                Player p = Login(r);
                Item item = p.Inventory.FirstOrDefault(i => i.Id == r.B("ItemUnitId")) ?? throw Http(404);
                long count = (long)(r.Body?["ConsumeCount"] ?? 1);
                if (item.RemainingUses == null || count < 1 || count > item.RemainingUses) throw Http(400);
                item.RemainingUses -= count;
                if (item.RemainingUses == 0) p.Inventory.Remove(item);
                return new JsonObject { ["ItemUnitId"] = item.Id, ["RemainingUses"] = item.RemainingUses };
            });
            // Coupons come from the catalogue file; each player may redeem a code once.
            On("/gameclient/redeemcoupon", r =>
            {
                Player p = Login(r);
                string code = (r.B("CouponCode") ?? "").Trim().ToUpperInvariant();
                if (!(Catalog["Coupons"]?[code] is JsonArray names)) throw Http(404);
                if (p.Coupons.Contains(code)) throw Http(409);
                p.Coupons.Add(code);
                return new JsonObject { ["GrantedItems"] = Arr(StrList(names).Select(n => (JsonNode)ItemJson(Grant(p, CatalogItem(n), "Coupon " + code)))) };
            });

            On("/gameclient/createcart_v2", r =>
            {
                Player p = Login(r);
                var order = new Order { PlayerId = p.Id, Contents = new JsonArray() };
                var currencies = new HashSet<string> { "TK", "BC" };
                foreach (JsonNode line in (r.Body?["Items"] as JsonArray) ?? throw Http(400))
                {
                    JsonObject item = CatalogItem(Str(line, "Name"));
                    if ((bool?)item["NotForSale"] == true) throw Http(400);
                    JsonObject prices = item["Prices"] as JsonObject ?? new JsonObject();
                    currencies.IntersectWith(prices.Select(kv => kv.Key));
                    long quantity = (long)(line["Quantity"] ?? 1);
                    for (long n = 0; n < quantity; n++)
                    {
                        var content = new JsonObject
                        {
                            ["ItemId"] = ++St.Seq,
                            ["Prices"] = prices.DeepClone(),
                            ["ObjectName"] = Str(item, "ObjectName"),
                            ["VCAmount"] = new JsonObject(),
                            ["DisplayName"] = Str(item, "DisplayName"),
                            ["Description"] = Str(item, "Description"),
                            ["ClassName"] = Str(item, "ClassName"),
                        };
                        if (Str(line, "Annotation") != null) content["Annotation"] = Str(line, "Annotation");
                        if (item["ValidUsageCount"] != null) content["ValidUsageCount"] = item["ValidUsageCount"].DeepClone();
                        order.Contents.Add(content);
                    }
                    foreach (KeyValuePair<string, JsonNode> kv in prices)
                    {
                        order.Totals[kv.Key] = (order.Totals.TryGetValue(kv.Key, out long t) ? t : 0) + (long)kv.Value * quantity;
                    }
                }
                string id = NewId();
                St.Orders[id] = order;
                return new JsonObject
                {
                    ["OrderId"] = id,
                    ["VirtualCurrency"] = Balances(p),
                    ["PaymentOptions"] = Arr(currencies.OrderBy(c => c).Select(c => (JsonNode)new JsonObject
                    {
                        ["Currency"] = c, ["ProviderName"] = "VirtualCurrency", ["Price"] = order.Totals.GetValueOrDefault(c), ["StoreCredit"] = 0,
                    })),
                    ["Contents"] = order.Contents.DeepClone(),
                };
            });
            On("/gameclient/initiatepurchase", r =>
            {
                Order o = MyOrder(r);
                string currency = r.B("Currency");
                if (o.Status != CreateCart && o.Status != Init) throw Http(409);
                if (currency == null || !o.Totals.ContainsKey(currency) || o.Contents.Any(c => c["Prices"]?[currency] == null)) throw Http(400);
                o.Currency = currency;
                o.Status = Init;
                return new JsonObject { ["OrderId"] = r.B("OrderId"), ["Purchase"] = new JsonObject { ["Status"] = o.Status } };
            });
            // Pays the order from the player's balance and puts the items in the inventory.
            On("/gameclient/completepurchase", r =>
            {
                Order o = MyOrder(r);
                Player p = PlayerById(o.PlayerId);
                if (o.Status == Init)
                {
                    long price = o.Totals[o.Currency];
                    if ((o.Currency == "TK" ? p.TK : p.BC) < price)
                    {
                        o.Status = FailedByProvider;
                    }
                    else
                    {
                        Adjust(p, o.Currency, -price);
                        foreach (JsonNode c in o.Contents) o.Items.Add(ItemJson(Grant(p, CatalogItem(Str(c, "ObjectName")), Str(c, "Annotation"))));
                        o.Status = Succeeded;
                    }
                }
                else if (o.Status != Succeeded && o.Status != FailedByProvider)
                {
                    throw Http(409);
                }
                return new JsonObject
                {
                    ["OrderId"] = r.B("OrderId"),
                    ["Purchase"] = new JsonObject { ["Status"] = o.Status },
                    ["Items"] = o.Items.DeepClone(),
                    ["VirtualCurrency"] = Balances(p),
                };
            });
            // Real-money purchases cannot be verified here, so they are always refused.
            On("/gameclient/validateandroidpurchase", r => new JsonObject { ["status"] = "Invalid" });
            On("/gameclient/validateiosreceipt", r => new JsonObject { ["Status"] = "Invalid" });

            On("/gameclient/gettitledata", r => TitleValues(r));
            On("/gameclient/getlargetitledata", r => TitleValues(r));

            On("/eventlog/putevent", r => { St.Events.Add(r.Body?.DeepClone()); return null; });
            On("/gameclient/submituserfeedback", r =>
            {
                Player p = Login(r);
                JsonNode report = r.Body?.DeepClone() ?? new JsonObject();
                report["From"] = p.Id;
                report["Received"] = Time(Now);
                St.Feedback.Add(report);
                return null;
            });
        }

        string CatalogVersion { get { return Str(Catalog, "CatalogVersion"); } }

        JsonObject CatalogItem(string name)
        {
            return (Catalog["Catalog"] as JsonArray).OfType<JsonObject>().FirstOrDefault(i => Str(i, "ObjectName") == name) ?? throw Http(400);
        }

        Item Grant(Player p, JsonObject catalogItem, string annotation)
        {
            var item = new Item
            {
                Id = NewId(),
                ObjectName = Str(catalogItem, "ObjectName"),
                ClassName = Str(catalogItem, "ClassName"),
                PurchaseDate = Time(Now),
                Annotation = annotation,
                CatalogVersion = CatalogVersion,
                RemainingUses = (long?)catalogItem["ValidUsageCount"],
            };
            p.Inventory.Add(item);
            return item;
        }

        /// <summary>The client's ItemUnitSummary.</summary>
        static JsonObject ItemJson(Item i)
        {
            var o = new JsonObject
            {
                ["ObjectName"] = i.ObjectName,
                ["ItemUnitId"] = i.Id,
                ["ClassName"] = i.ClassName,
                ["PurchaseDate"] = i.PurchaseDate,
                ["CatalogVersion"] = i.CatalogVersion,
            };
            if (i.RemainingUses != null) o["RemainingUses"] = i.RemainingUses;
            if (i.Annotation != null) o["Annotation"] = i.Annotation;
            return o;
        }

        Order MyOrder(Req r)
        {
            Player p = Login(r);
            Order o;
            if (!St.Orders.TryGetValue(r.B("OrderId") ?? "", out o) || o.PlayerId != p.Id) throw Http(404);
            return o;
        }

        /// <summary>{"Data":{key:value}} for the requested keys found in the title-data file.</summary>
        JsonObject TitleValues(Req r)
        {
            var data = new JsonObject();
            foreach (string key in StrList(r.Body?["Keys"]))
            {
                if (TitleData[key] != null) data[key] = TitleData[key].DeepClone();
            }
            return new JsonObject { ["Data"] = data };
        }
    }
}
