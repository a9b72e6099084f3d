/*
 * Combat status is held as integer values keyed by a flag name plus an optional string, and can be
 * set singly or as a whole list.
 */
using System.Collections.Generic;

using UnityEngine;
interface ICombatEntity
{
	void SetCombatStatus(List<ServiceCombatStatusData> status);
	void SetCombatStatus(string StatusFlag, int StatusValue, string StatusString = "" );
	List<ServiceCombatStatusData> GetCombatStatusList();
	int GetCombatStatus(string StatusFlag, string StatusString = "");
}
