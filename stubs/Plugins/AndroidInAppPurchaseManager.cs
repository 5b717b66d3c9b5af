// Stand-in for the Android native plugin's Google Play billing (AndroidInAppPurchaseManager and its
// billing types): it connects and lists the products of the game's settings file
// Resources/BillingProducts.json, and every purchase answers unpaid. Only a test's own call to
// SetPaidForTests(true) makes purchases pay.
using System;
using System.Collections.Generic;
using System.Text.Json;
using SA.Common.Pattern;
using UnityEngine;

public enum GooglePurchaseState
{
    purchased,
    unpaid
}

public class GoogleProductTemplate
{
    public string SKU;
    public string Title;
    public string Description;
    public float Price;
    public string PriceCurrencyCode;
    public string LocalizedPrice;
    public long PriceAmountMicros;
    public string OriginalJson;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OriginalJson;
    public string Signature;
    public string DeveloperPayload;
    public GooglePurchaseState State;
}

public class BillingResult
{
    public const int Ok = 0, Error = 6, ItemNotOwned = 8;

    public bool IsSuccess
    {
        get { return Response == Ok; }
    }

    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }

    internal BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }
}

public class AndroidInventory
{
    public List<GooglePurchaseTemplate> Purchases { get; } = new List<GooglePurchaseTemplate>();
    public List<GoogleProductTemplate> Products { get; } = new List<GoogleProductTemplate>();

    public GoogleProductTemplate GetProductDetails(string SKU)
    {
        return Products.Find(p => p.SKU == SKU);
    }
}

public class AndroidInAppPurchaseManager : Singleton<AndroidInAppPurchaseManager>
{
    public static event Action<BillingResult> ActionProductPurchased = delegate { };
    public static event Action<BillingResult> ActionProductConsumed = delegate { };
    public static event Action<BillingResult> ActionBillingSetupFinished = delegate { };
    public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };

    bool paid;
    int orders;

    /// <summary>
    /// For tests only: true makes the next purchases paid (they succeed and go to the inventory).
    /// It holds until the billing object ends (Host.Reset).
    /// </summary>
    public static void SetPaidForTests(bool paidForTests)
    {
        Instance.paid = paidForTests;
    }

    public static AndroidInAppPurchaseManager Client
    {
        get { return Instance; }
    }

    public bool IsConnected { get; private set; }
    public bool IsConnectingToServiceInProcess { get; private set; }
    public bool IsProductRetrievingInProcess { get; private set; }
    public bool IsInventoryLoaded { get; private set; }
    public AndroidInventory Inventory { get; } = new AndroidInventory();

    public void Connect()
    {
        IsConnectingToServiceInProcess = true;
        Later(() =>
        {
            IsConnectingToServiceInProcess = false;
            IsConnected = true;
            // Connecting here always succeeds, while a Google Play billing connection can also end
            // in an error.
            ActionBillingSetupFinished(new BillingResult(BillingResult.Ok, "Billing connected"));
        });
    }

    /// <summary>
    /// Settings: a list of { "SKU", "Title", "Description", "Price", "PriceCurrencyCode" }.
    /// </summary>
    public void RetrieveProducDetails()
    {
        IsProductRetrievingInProcess = true;
        Later(() =>
        {
            Inventory.Products.Clear();
            using (JsonDocument doc = JsonDocument.Parse(Resources.Load<TextAsset>("BillingProducts").text))
            {
                foreach (JsonElement e in doc.RootElement.EnumerateArray())
                {
                    var product = e.Deserialize<GoogleProductTemplate>(new JsonSerializerOptions { IncludeFields = true });
                    // The price text comes out as "1.99 USD" in invariant form, while Google Play
                    // gives it already formatted for the player's locale, such as "$1.99".
                    product.LocalizedPrice = product.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + product.PriceCurrencyCode;
                    product.PriceAmountMicros = (long)Math.Round(product.Price * 1000000.0);
                    product.OriginalJson = e.GetRawText();
                    Inventory.Products.Add(product);
                }
            }
            IsProductRetrievingInProcess = false;
            IsInventoryLoaded = true;
            ActionRetrieveProducsFinished(new BillingResult(BillingResult.Ok, "Products: " + Inventory.Products.Count));
        });
    }

    public void Purchase(string SKU)
    {
        bool paidNow = paid;
        Later(() =>
        {
            // Signature and developer payload stay empty here, unlike Google Play, which signs
            // each purchase's data.
            var purchase = new GooglePurchaseTemplate
            {
                SKU = SKU,
                DeveloperPayload = string.Empty,
                Signature = string.Empty,
                State = paidNow ? GooglePurchaseState.purchased : GooglePurchaseState.unpaid
            };
            purchase.OriginalJson = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["orderId"] = paidNow ? "test-order-" + ++orders : string.Empty,
                ["productId"] = SKU,
                ["purchaseState"] = purchase.State.ToString()
            });
            if (!paidNow)
            {
                ActionProductPurchased(new BillingResult(BillingResult.Error, "Payment not made: " + SKU + " is unpaid", purchase));
                return;
            }
            Inventory.Purchases.Add(purchase);
            ActionProductPurchased(new BillingResult(BillingResult.Ok, "Purchased " + SKU, purchase));
        });
    }

    /// <summary>
    /// The service ends with its object (Host.Reset); the listeners of that run go with it.
    /// </summary>
    void OnDestroy()
    {
        ActionProductPurchased = delegate { };
        ActionProductConsumed = delegate { };
        ActionBillingSetupFinished = delegate { };
        ActionRetrieveProducsFinished = delegate { };
    }

    public void Consume(string SKU)
    {
        Later(() =>
        {
            GooglePurchaseTemplate purchase = Inventory.Purchases.Find(p => p.SKU == SKU);
            if (purchase == null)
            {
                ActionProductConsumed(new BillingResult(BillingResult.ItemNotOwned, "Not owned: " + SKU,
                    new GooglePurchaseTemplate { SKU = SKU, OriginalJson = string.Empty, Signature = string.Empty, DeveloperPayload = string.Empty, State = GooglePurchaseState.unpaid }));
                return;
            }
            Inventory.Purchases.Remove(purchase);
            ActionProductConsumed(new BillingResult(BillingResult.Ok, "Consumed " + SKU, purchase));
        });
    }
}
