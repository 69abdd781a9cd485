/*
 * Holds the in-app purchase state: a read-only init flag, the last purchased product, and
 * callbacks for loading and purchase results.
 */
using System;
using UnityEngine;

public class OneStoreIapManager : Singlet<OneStoreIapManager>
{
    public bool isInited
    {
        get { return inited; }
    }

    public OneStoreProduct lastPurchasedProduct { get; private set; }

    public Action<bool> OnProductsLoaded;
    public Action<bool> OnPurchaseComplete;
        
    private bool inited;
    private const string appId = "YOUR_ONESTORE_APP_ID";
}
