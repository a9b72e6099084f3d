/*
 * Shows one reward of an event tier or mail. init turns on only the visual that matches the reward
 * type, loads a card, pack or item prefab into RewardContainer or shows a fixed currency object,
 * and fills Description and QuantityText. index picks the entry from the data's Cards, Packs or
 * Items list and is not read for the other types. A tap, wired in Start, hands the data from the
 * last init to the callback SetOnTap stored.
 */
using System;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// One reward of an event tier or mail: a card, pack or item shown through RewardContainer, or a
/// currency, salvage or leader XP icon, with its quantity.
/// </summary>
public class EventReward : MonoBehaviour
{
	public enum RewardType { Pack, Card, Item, LeaderToken, Gems, Salvage, Coins }

	public AssetPrefab RewardContainer;
	public GameObject CoinsReward;
	public GameObject GemsReward;
	public GameObject SalvageReward;
	public LeaderTokenReward LeaderTokenReward;
	public GameObject RandomLeaderTokenReward;
	public TextMeshPro QuantityText;
	public tk2dUIItem Button;

	public string Description { get; private set; }

	private ServiceEventRewardData _model;
	private Action<ServiceEventRewardData> _onTap;

	void Start()
	{
		if (Button != null)
		{
			Button.OnClick += OnTap;
		}
	}

	public void init(ServiceEventRewardData data, RewardType type, int index)
	{
		_model = data;
		// All six objects are set on or off on every call, so a reused entry hides the visual of
		// its previous type.
		RewardContainer.gameObject.SetActive(type == RewardType.Card || type == RewardType.Pack || type == RewardType.Item);
		CoinsReward.SetActive(type == RewardType.Coins);
		GemsReward.SetActive(type == RewardType.Gems);
		SalvageReward.SetActive(type == RewardType.Salvage);
		// A leader token ID of 0 or below means a random leader: the generic object shows instead
		// of LeaderTokenReward, and the LeaderToken case below splits the same way.
		LeaderTokenReward.gameObject.SetActive(type == RewardType.LeaderToken && data.LeaderTokenID > 0);
		RandomLeaderTokenReward.SetActive(type == RewardType.LeaderToken && data.LeaderTokenID <= 0);

		int quantity = 0;
		// Clears any callback left by an earlier init, so only the item-icon branch below installs
		// one.
		RewardContainer.SetCallback(null);
		switch (type)
		{
			case RewardType.Card:
				// index must be within Cards; the shared "Card" asset is built from ID and level,
				// e.g. card 12 at level 3.
				ServiceRewardUnitData card = data.Cards[index];
				ServiceAssetPrefabData cardAsset = new ServiceAssetPrefabData();
				cardAsset.assetName = "Card";
				cardAsset.assetCardID = card.ID;
				cardAsset.assetCardLevel = card.Level;
				RewardContainer.LoadAsset(cardAsset);
				quantity = card.Number;
				Description = Managers.Card.GetCardByID(card.ID).Name;
				break;
			case RewardType.Pack:
				// When the store has no pack with this ID, nothing loads and Description is empty,
				// but the quantity still shows.
				ServiceStoreItemData pack = Managers.Store.GetStoreItemByID(data.Packs[index].ID);
				if (pack != null && pack.AssetPrefab != null)
				{
					RewardContainer.LoadAsset(pack.AssetPrefab);
				}
				quantity = data.Packs[index].Quantity;
				Description = pack != null ? pack.Name : string.Empty;
				break;
			case RewardType.Item:
				ServiceItemData item = Managers.Items.GetItem(data.Items[index].ItemID);
				if (item.AssetPrefab != null)
				{
					RewardContainer.LoadAsset(item.AssetPrefab);
				}
				else
				{
					// An item with no prefab loads the generic ItemIcon from the item's icon
					// bundle, and the callback then sets that object's sprite to the item's icon.
					RewardContainer.SetCallback(go =>
					{
						if (go != null)
						{
							go.GetComponent<tk2dSprite>().SetSprite(item.Icon);
						}
					});
					RewardContainer.LoadAsset("ItemIcon", item.IconBundleID);
				}
				quantity = data.Items[index].Number;
				Description = item.Name + "\n" + item.Description;
				break;
			case RewardType.LeaderToken:
				if (data.LeaderTokenID > 0)
				{
					LanviMex.Data.Card leader = Managers.Card.GetCardByID(data.LeaderTokenID);
					LeaderTokenReward.init(leader, data.LeaderXP);
					Description = leader.Name;
				}
				else
				{
					Description = LocalizationUtil.LocalizeUI("Random Leader");
				}
				// For a leader token the quantity is the XP, so Description ends like " +250 XP".
				quantity = data.LeaderXP;
				Description += " +" + quantity + " " + LocalizationUtil.LocalizeUI("XP");
				break;
			case RewardType.Gems:
				quantity = data.HardCurrency;
				Description = quantity + " " + LocalizationUtil.LocalizeUI("Gems");
				break;
			case RewardType.Salvage:
				quantity = data.SalvagePoints;
				Description = quantity + " " + LocalizationUtil.LocalizeUI("Salvage");
				break;
			case RewardType.Coins:
				quantity = data.SoftCurrency;
				Description = quantity + " " + LocalizationUtil.LocalizeUI("Coins");
				break;
		}

		// Cards and packs show a count only above one, e.g. "x3"; amounts show as "+500".
		if (type == RewardType.Card || type == RewardType.Pack)
		{
			QuantityText.text = quantity > 1 ? "x" + quantity : string.Empty;
		}
		else
		{
			QuantityText.text = "+" + quantity;
		}
	}

	public void SetOnTap(Action<ServiceEventRewardData> callback)
	{
		_onTap = callback;
	}

	void OnTap()
	{
		if (_onTap != null)
		{
			_onTap(_model);
		}
	}
}
