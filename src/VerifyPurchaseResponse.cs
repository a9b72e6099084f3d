/*
 * Extends the purchase result with store verification details. It reads the price, currency,
 * product, quantity and purchase type as strings with fallbacks, plus the receipt text and newly
 * granted units. It also reads the id of any opened item.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class VerifyPurchaseResponse : PurchasableItemResponse
{
	public VerifyPurchaseResponse (JSONObject json) : base(json)
	{
		// These values stay strings; a missing gross amount or quantity becomes "0".
		gross_amount = json.ToJSONString("expected_gross", "0");
		currency_code = json.ToJSONString("currency_type", "USD");
		product_id = json.ToJSONString("product_id", "com.kongregate.mobile.tyrant.t01");
		quantity_purchased = json.ToJSONString("quantity", "0");
		purchase_type = json.ToJSONString("purchase_type", "???");

        // Re-reads the same three currency keys the base constructor reads, with the same 0
        // fallback.
        hc = json.ToJSONInt("new_hc", 0);
        sc = json.ToJSONInt("new_sc", 0);
        sc2 = json.ToJSONInt("new_salvage", 0);

        if (json.HasField("receipt_json"))
        {
            JSONObject receipt = json.GetField("receipt_json");
            // The transaction id is the receipt object's base string, and both forms are logged to
            // the console.
            transaction_id = receipt.baseString;
            System.Console.WriteLine("Has receipt_json: " + transaction_id);
            System.Console.WriteLine("receipt_json object tostring: " + receipt.ToString());
        }

        // NewCards is never left null here; it becomes an empty list when "new_units" is absent.
        if (json.HasField("new_units"))
        {
            NewCards = json.ToJSONList<ServiceDeckCardData>("new_units");       
        }
        else
        {
            NewCards = new List<ServiceDeckCardData>();
        }
        // 0 means no item was opened.
        item_id = json.ToJSONInt("opened_item", 0);
    }
    public string gross_amount { get; set; }
    public string currency_code { get; set; }
    public string product_id { get; set; }
    public string quantity_purchased { get; set; }
    public string transaction_id { get; set; }
    public string purchase_type { get; set; }
    public int item_id { get; set; }
}
