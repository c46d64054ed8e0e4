// Stand-in for the Unibill in-app billing plug-in, written for this project. The store is not
// reached: the products given to Initialise are known, and every purchase answers unpaid
// (onPurchaseFailed, on the next frame). Only a test's own call to CompletePaidPurchase makes a
// purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unibill
{
	public class ProductDefinition
	{
		public string Id { get; private set; }
		public PurchaseType Type { get; private set; }

		public ProductDefinition(string id, PurchaseType type)
		{
			Id = id;
			Type = type;
		}
	}

	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }

		internal PurchaseEvent(PurchasableItem item, string receipt)
		{
			PurchasedItem = item;
			Receipt = receipt;
		}
	}

	public class PurchaseFailedEvent
	{
		public PurchasableItem PurchasedItem { get; private set; }

		internal PurchaseFailedEvent(PurchasableItem item)
		{
			PurchasedItem = item;
		}
	}
}

public enum PurchaseType
{
	Consumable,
	NonConsumable,
	Subscription
}

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public string Id { get; private set; }

	internal PurchasableItem(string id)
	{
		Id = id;
	}
}

public static class Unibiller
{
	public static Action<PurchasableItem> onPurchaseDeferred;
	public static Action<Unibill.PurchaseEvent> onPurchaseCompleteEvent;
	public static Action<Unibill.PurchaseFailedEvent> onPurchaseFailed;
	public static Action<UnibillState> onBillerReady;
	public static Action<bool> onTransactionsRestored;

	static readonly Dictionary<string, PurchasableItem> products = new Dictionary<string, PurchasableItem>();

	public static void Initialise(List<Unibill.ProductDefinition> runtimeProducts)
	{
		foreach (Unibill.ProductDefinition p in runtimeProducts)
			products[p.Id] = new PurchasableItem(p.Id);
		EngineHost.NextFrame(() => {
			if (onBillerReady != null)
				onBillerReady(UnibillState.SUCCESS);
		});
	}

	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		PurchasableItem item;
		if (!products.TryGetValue(purchasableId, out item))
			item = new PurchasableItem(purchasableId);
		EngineHost.NextFrame(() => {
			if (onPurchaseFailed != null)
				onPurchaseFailed(new Unibill.PurchaseFailedEvent(item));
		});
	}

	/// <summary>For a test only: the store reports the product paid, with this receipt.</summary>
	public static void CompletePaidPurchase(string purchasableId, string receipt)
	{
		if (onPurchaseCompleteEvent != null)
			onPurchaseCompleteEvent(new Unibill.PurchaseEvent(new PurchasableItem(purchasableId), receipt));
	}

	/// <summary>Forgets the products and every subscriber (for a host or a test starting anew).</summary>
	public static void Reset()
	{
		products.Clear();
		onPurchaseDeferred = null;
		onPurchaseCompleteEvent = null;
		onPurchaseFailed = null;
		onBillerReady = null;
		onTransactionsRestored = null;
	}
}
