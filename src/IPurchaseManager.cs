/*
 * Purchasing contract: buy by identifier, refresh and read store items, check for pending
 * transactions and unconsumed purchases.
 */
using System.Collections.Generic;

public interface IPurchaseManager
{
	void Purchase(string identifier);

	bool CanMakePayments
	{
		get;
	}
	
	void RefreshItems();

	List<ServiceStoreItemData> Items
	{
		get;
	}
	
	bool IsTransactionPending
	{
		get;
	}
	void Reset();
	void CheckUnconsumedPurchases();

	string getBundleCost(string bundle_id);
}
