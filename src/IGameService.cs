/*
 * Contract for the game's service calls. Apart from SetCredentials, every member returns an
 * IEnumerator. All of those except the two LogEvent overloads hand their typed response to an
 * Action callback rather than returning it. The returned enumerator is what a caller steps
 * through, for example as a Unity coroutine, and the outcome is read inside the callback.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public interface IGameService 
{
	void SetCredentials(String userID, String password);
	
	IEnumerator InitGame(Action<InitResponse> callback);
	IEnumerator UpdateGame(Action<InitResponse> callback);
	
	IEnumerator SetUserFlag(String flag, int value, Action<SetUserFlagResponse> callback);
	
	IEnumerator GetVersionNumber(Action<GetVersionResponse> callback);
	
	IEnumerator LogEvent(string eventName, string subcat, string item_id);
	IEnumerator LogEvent(string eventName, Hashtable args);

	IEnumerator SetDeckCards(int deckID, int commanderIndex, List<int> cards, Action<SetDeckResponse> callback);

	IEnumerator StartMission(int missionID, Action<StartMissionResponse> callback);
	IEnumerator PlayCard(int hostID, long battleID, int cardUID, int cardUID2, Action<PlayCardResponse> callback);
	
	// Upgrade Cards
	IEnumerator UpgradeCard(int cardUID, Action<UpgradeCardResponse> callback);

	// Recycle Cards
	IEnumerator SalvageCard(int cardUID, Action<SalvageCardResponse> callback);

	IEnumerator FuseCard(int fusionId, int unitIndex1, int unitIndex2, Action<FuseCardResponse> callback);
}
