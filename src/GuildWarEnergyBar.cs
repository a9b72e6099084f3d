/*
 * Shows guild war energy as a progress bar that stays hidden until its icon asset finishes loading
 * and then moves one point down each time a COMBAT_STARTED message arrives. The listener is added
 * in Awake and removed in OnDestroy, so it covers the object's whole lifetime. initialize must run
 * first, because it supplies MaxValue and the starting Value.
 */
using System.Collections;
using LanviMex.Utils;
using UnityEngine;

public class GuildWarEnergyBar : tk2dUIProgressBar
{
    public AssetPrefab IconAsset;
    private ServiceGuildWarData model;

    void Awake()
    {
        Messenger<ServiceCombatData>.AddListener("COMBAT_STARTED", decrementEnergy);
    }

    void OnDestroy()
    {
        Messenger<ServiceCombatData>.RemoveListener("COMBAT_STARTED", decrementEnergy);
    }

    public void initialize(ServiceGuildWarData data)
    {
        model = data;

        // The bar stays hidden until the asset's load callback runs; if EnergyAsset is null it is
        // never shown by this method.
        gameObject.SetActive(false);
        if (model.EnergyAsset != null)
        {
            IconAsset.SetCallback((go) =>
            {
                gameObject.SetActive(true);
            });
            IconAsset.LoadAsset(model.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
        }

        MaxValue = model.MaxEnergy;
        Value = model.Energy;
    }

    public IEnumerator AnimateUpdate(int energy)
    {
        yield return StartCoroutine (ValueTo(energy, 1, 0.1f));
    }

    void decrementEnergy(ServiceCombatData combatData = null)
    {
        // Animates from the current Value to one point lower, so each combat start takes one unit
        // of energy.
        StartCoroutine(ValueTo(Value - 1, 1, 0.1f));
    }
}
