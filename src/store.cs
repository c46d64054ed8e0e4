/*
 * Registers purchase callbacks with Unibiller, declares six consumable coin packs and starts the
 * biller, then credits coins when a purchase completes. Only onPurchased does any work. It maps
 * the product id to a coin amount and reports the purchase, with a Unix-seconds timestamp and the
 * receipt, to ClientWork on the scripts object. It then adds the coins to the on-screen counter
 * and plays a cash sound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Unibill;

public class store : MonoBehaviour {

    private PurchasableItem[] items;


    // Use this for initialization
    void Awake () {          
		// The handlers are attached before the Initialise call below, so any event that Initialise
		// raises already reaches them.
		Unibiller.onBillerReady           += onBillerReady;
		Unibiller.onTransactionsRestored  += onTransactionsRestored;
		Unibiller.onPurchaseFailed        += onFailed;
		Unibiller.onPurchaseCompleteEvent += onPurchased;
		Unibiller.onPurchaseDeferred      += onDeferred;


        // Every pack is Consumable, so the same id can be bought again; each id here must also be
        // matched in onPurchased, or a purchase of it credits nothing.
        List<ProductDefinition> allProducts = new List<ProductDefinition>(new ProductDefinition[] {
			 new ProductDefinition ("com.ixnevo.towerstones.coins_5000_0.99",			PurchaseType.Consumable),
			 new ProductDefinition ("com.ixnevo.towerstones.coins_12000_1.99",			PurchaseType.Consumable),
			 new ProductDefinition ("com.ixnevo.towerstones.coins_20000_2.99",			PurchaseType.Consumable),
			 new ProductDefinition ("com.ixnevo.towerstones.coins_40000_5.99",			PurchaseType.Consumable),
			 new ProductDefinition ("com.ixnevo.towerstones.coins_100000_15.99",			PurchaseType.Consumable),
			 new ProductDefinition ("com.ixnevo.towerstones.coins_300000_29.99",			PurchaseType.Consumable),



        });

        
		Unibiller.Initialise(allProducts);

    }
 
    private void onBillerReady(UnibillState state) {
    }

    private void onTransactionsRestored(bool success) {
    }

    private void onPurchased(PurchaseEvent e) {            
        
        uint coins = 0;

        if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_5000_0.99") {
            coins = 5000;
        } else if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_12000_1.99") {
            coins = 12000;
        } else if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_20000_2.99") {
            coins = 20000;
        } else if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_40000_5.99") {
            coins = 40000;
        } else if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_100000_15.99") {
            coins = 100000;
        } else if (e.PurchasedItem.Id == "com.ixnevo.towerstones.coins_300000_29.99") {
            coins = 300000;
        }

        // An id not matched above leaves coins at 0, so nothing is sent, credited or played.
        if (coins == 0) {
            return;
        }
       
        // Whole seconds since 1970-01-01 UTC, with the fraction dropped by the cast.
        long ticks = (long)(System.DateTime.UtcNow - new System.DateTime (1970, 1, 1)).TotalSeconds;

        // Requires an object named scripts that carries ClientWork; the purchase is reported there
        // before the local coin counter is credited.
        GameObject.Find ("scripts").GetComponent<ClientWork> ().SendPurchase (coins, ticks, e.PurchasedItem.Id, e.Receipt);

        coinsCountRefresher.PlusAddValue (coins);

        GameObject s = GameObject.Find ("sfx");
        if (s != null)
            s.GetComponent<AudioSource> ().PlayOneShot (s.GetComponent<sounds> ().cashbox);
 
    }  
    
    private void onCancelled(PurchasableItem item) {
    }

    private void onDeferred(PurchasableItem item) {
    } 
    
    private void onFailed(PurchaseFailedEvent e) { 
    }
    
}
