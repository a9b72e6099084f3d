/*
 * Drives a popup that shows one leader's training rank, stat bonuses and what the next training
 * costs, and lets the player start, inspect, rush or collect a training task. Init stores the
 * commander and calls UpdateLeader, which re-reads the commander, boost levels and next-rank cost
 * from the HeroTraining manager and then redraws the panels through RefreshLeaderStats and
 * UpdateBonusDisplay. _currentRank is a browsing cursor that NextLevel and PreviousLevel move and
 * UpdateLeader resets. SubPopupOpen marks when the progress sub-popup was opened, so the next pop
 * animations only slide Details and leave the hero where it is. Awake must run before any
 * sub-popup is used, since it loads both of them.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex;
using TMPro;
using UnityEngine;

public class LeaderTrainingPopup : Popup
{
  public HeroSquadSlot Hero;
  public GameObject Details;
  public tk2dSprite Logo;
  public TextMeshPro TrainingMessageText;
  public GameObject PreviousRankButton;
  public GameObject NextRankButton;
  public HeroSquadBonus CurrentBonus;
  public HeroSquadBonus NextBonus;
  public HeroSquadBonus MaxBonus;
  public GameObject CurrentAndNextBonusPanel;
  public GameObject MaxBonusPanel;
  public GameObject StartTrainingPanel;
  public AssetPrefab IngredientIcon;
  public TextMeshPro IngredientText;
  public LeaderCardSmall LevelRequirementIcon;
  public TextMeshPro LevelRequirementText;
  public TextMeshPro TrainingTimeText;
  public GameObject StartTrainingButton;
  public TrainingStatus TrainingProgressDisplay;
  public TextMeshPro TrainingTimeRemainingText;
  public GameObject MaxTrainingMessage;
  public GameObject LeaderTrainingProgressPopupPrefab;
  public GameObject LeaderTrainingCompletePopupPrefab;

  /// <summary>
  /// When set, the hero flies out of and back into this island's position, and the island is hidden
  /// while the popup is shown.
  /// </summary>
  private LeaderIsland _sourceIsland;
  private ServiceDeckCommanderData _commanderData;
  private ServiceHeroTrainingData _trainingData;
  private ServiceHeroTrainingCostData _trainingRequirements;
  /// <summary>
  /// Active training tasks from the manager; the progress and complete flows use element 0 and
  /// resolve its commander from TaskID1, not from _commanderData.
  /// </summary>
  private List<ServiceUserTaskData> _currentTraining;
  /// <summary>
  /// Rank whose bonus CurrentBonus shows; NextBonus shows the rank after it.
  /// </summary>
  private int _currentRank;
  private LeaderTrainingProgressPopup _leaderTrainingProgressPopup;
  private LeaderTrainingCompletePopup _leaderTrainingCompletePopup;

  public bool SubPopupOpen { get; private set; }

  private void Awake()
  {
    // Both sub-popups are loaded once and marked DontDestroyOnHide, so the same instances are
    // re-initialised and reused each time.
    _leaderTrainingProgressPopup = Managers.Popup.Load<LeaderTrainingProgressPopup>(LeaderTrainingProgressPopupPrefab);
    _leaderTrainingProgressPopup.DontDestroyOnHide = true;
    _leaderTrainingCompletePopup = Managers.Popup.Load<LeaderTrainingCompletePopup>(LeaderTrainingCompletePopupPrefab);
    _leaderTrainingCompletePopup.DontDestroyOnHide = true;
  }

  public LeaderTrainingPopup Init(ServiceDeckCommanderData CommanderData,LeaderIsland SourceIsland = null)
  {
    base.Init();

    _commanderData = CommanderData;
    // Also set again inside UpdateLeader from the freshly fetched commander.
    _currentRank = _commanderData.TrainingLevel;

    _sourceIsland = SourceIsland;

    SubPopupOpen = false;

    Hero.Leader.SetOnClick(() =>
    {
      StartCoroutine(Hero.Leader.ShowExpression(LeaderIsland.Expression.victory, 2));
    });

    // Must come before UpdateLeader, because RefreshLeaderStats looks through this list to find a
    // running task for the hero.
    _currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();

    UpdateLeader();

    PopAnimation = TPopAnimation.Custom;

    ShowSound = "UI/lanvimex_swipe";
    HideSound = "UI/lanvimex_swipe";

    // Details starts at x = 8, the same point PopOutAnimation sends it to, so PopInAnimation
    // slides it in from the right.
    Details.transform.localPosition = new Vector3(8, 0, 0);
    Details.transform.localScale = Vector3.one;
    transform.localScale = Vector3.one;

    // With a source island the hero stays hidden until PopInAnimation places it over the island
    // and turns it on.
    if (SourceIsland == null)
    {
      Hero.Leader.gameObject.SetActive(true);
    }
    else
    {
      Hero.Leader.gameObject.SetActive(false);
    }

    return this;
  }

  public override AbstractGoTween PopInAnimation()
  {
    StartCoroutine(Hero.Leader.ShowExpression(LeaderIsland.Expression.victory, 1));

    GoTweenFlow flow = new GoTweenFlow();
    flow.autoRemoveOnComplete = true;

    // The hero fly-in runs only on a real open; when returning from the progress sub-popup only
    // Details animates.
    if (!SubPopupOpen)
    {
      // The rank and bonus badges are hidden during the fly-in and turned back on by the chain's
      // completion handler.
      Hero.TrainingLevel.gameObject.SetActive(false);
      Hero.SquadBonus.gameObject.SetActive(false);

      // Stops any running pop-out tween on the hero so it cannot fight the new one.
      Go.killAllTweensWithTarget(Hero.Leader.transform);

      if (_sourceIsland != null)
      {
        _sourceIsland.gameObject.SetActive(false);
        // The hero takes the island's world x and y but keeps its parent's z.
        Hero.Leader.transform.position = new Vector3(_sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z);
        // Island lossyScale is divided by the parent's localScale to match on-screen size, e.g.
        // lossyScale 0.6 under a parent scaled 2 gives local scale 0.3.
        Hero.Leader.transform.localScale = new Vector3(
          _sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, 
          _sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y,
          _sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z);
      }
      else
      {
        Hero.Leader.transform.position = Vector3.zero;
        Hero.Leader.transform.localScale = Vector3.one * 0.5f;
      }
      Hero.Leader.gameObject.SetActive(true);

      GoTweenChain chain = new GoTweenChain();
      chain.autoRemoveOnComplete = true;
      // The hero overshoots to 1.1 in 0.15s, then settles at 1 in 0.1s, ending at the parent's
      // origin.
      chain.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
      chain.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

      flow.insert(0, chain);

      chain.setOnCompleteHandler((a) =>
      {
        Hero.TrainingLevel.gameObject.SetActive(true);
        Hero.SquadBonus.gameObject.SetActive(true);
      });
    }

    // Cleared here so the next open or close plays the full hero animation again.
    SubPopupOpen = false;

    Go.killAllTweensWithTarget(Details.transform);

    GoTweenChain chain2 = new GoTweenChain();
    chain2.autoRemoveOnComplete = true;
    // Details overshoots past centre to x = -1, then settles at 0.
    chain2.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-1f,0,0)).setEaseType(GoEaseType.QuadIn)));
    chain2.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

    flow.insert(0, chain2);

    return flow;
  }

  public override AbstractGoTween PopOutAnimation()
  {
    GoTweenFlow flow = new GoTweenFlow();
    flow.autoRemoveOnComplete = true;

    if (!SubPopupOpen)
    {
      Hero.TrainingLevel.gameObject.SetActive(false);
      Hero.SquadBonus.gameObject.SetActive(false);

      Go.killAllTweensWithTarget(Hero.Leader.transform);
      GoTweenChain chain = new GoTweenChain();
      chain.autoRemoveOnComplete = true;

      // Also checks the transform, so the hero falls back to the centre at half scale when there
      // is no island.
      bool hasSourceIsland = _sourceIsland != null && _sourceIsland.transform != null;

      Vector3 v = hasSourceIsland ? new Vector3(_sourceIsland.transform.position.x, _sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z) :
          Vector3.zero;

      Vector3 s = hasSourceIsland ? new Vector3(
          _sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x,
          _sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y,
          _sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z) :
          Vector3.one * 0.5f;

      // After the hero shrinks back, the island is shown again and the hero object is turned off.
      chain.setOnCompleteHandler((a) =>
      {
        if (_sourceIsland != null)
        {
          _sourceIsland.gameObject.SetActive(true);
        }

        Hero.Leader.gameObject.SetActive(false);
      });
      chain.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
      chain.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(s).position(v).setEaseType(GoEaseType.QuadInOut)));

      flow.insert(0, chain);
    }

    Go.killAllTweensWithTarget(Details.transform);

    GoTweenChain chain2 = new GoTweenChain();
    chain2.autoRemoveOnComplete = true;
    chain2.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1f,0,0)).setEaseType(GoEaseType.QuadOut)));
    // Details returns to x = 8, matching the start position set in Init.
    chain2.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(8f,0,0)).setEaseType(GoEaseType.QuadIn)));

    flow.insert(0, chain2);

    return flow;
  }

  /// <summary>
  /// No bounds check here; UpdateBonusDisplay hides the rank buttons at the ends of the allowed
  /// range.
  /// </summary>
  public void NextLevel()
  {
    _currentRank++;
    UpdateBonusDisplay();
  }

  public void PreviousLevel()
  {
    _currentRank--;
    UpdateBonusDisplay();
  }

  public void StartTraining()
  {
    // Null when the manager has no cost for the next rank, for example at max rank.
    if (_trainingRequirements == null)
    {
      return;
    }

    var ingredient = Managers.Items.GetItem(_trainingRequirements.IngredientID);
    var allIngredients = Managers.Items.GetNumItem(_trainingRequirements.IngredientID);
    var qtyRequired = _trainingRequirements.IngredientQuantity;

    // Not enough of the ingredient: a message is shown and nothing is sent to the server.
    if (allIngredients < qtyRequired)
    {
      string msg = "Not enough {x} to train this hero.";
      msg = msg.Replace("{x}", ingredient.NamePlural + ":" + ingredient.ItemID);
      Managers.Popup.Message(msg, null, null, 4);

      return;
    }

    // The hero's level must be at least TrainingLevel + 1, e.g. TrainingLevel 2 needs Level 3 or
    // more.
    if (_commanderData.Level < _commanderData.TrainingLevel + 1)
    {
      string msg = "Upgrade this hero to level {x} to train.";
      msg = msg.Replace("{x}", (_commanderData.TrainingLevel + 1).ToString());
      Managers.Popup.Message(msg, null, null, 4);

      return;
    }

    // Input stays off until the server answers and is turned back on whatever the result; the view
    // only refreshes on success.
    IsTouchEnabled = false;
    Managers.HeroTraining.StartHeroTraining(_commanderData.CardID, (response) =>
    {
      IsTouchEnabled = true;
      if (response.Response.Result)
      {
        _currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();
        UpdateLeader();
        Messenger.Broadcast("HERO_TRAINING_UPDATED");
      }
    });
  }

  /// <summary>
  /// Opens the progress popup for a running task, or goes straight to collection when its end time
  /// has passed.
  /// </summary>
  public void ShowTrainingProgressPopup()
  {
    if (_currentTraining.Count == 0)
    {
      return;
    }
    var commander = Managers.HeroTraining.GetCommander(_currentTraining[0].TaskID1);

    // Remaining seconds are EndTime minus current game time; zero or less counts as finished.
    if (_currentTraining[0].EndTime - DorvaDex.AbstractManagers.GameTime.seconds > 0)
    {
      _leaderTrainingProgressPopup.Init(commander, _currentTraining[0], Hero.Leader);
      // Finish-now callback; the task index comes from the progress popup.
      _leaderTrainingProgressPopup.setOnFinishNow((taskIndex) =>
      {
        // Rushing needs at least FinishNowCost hard currency.
        if (Managers.Player.HardCurrency >= _leaderTrainingProgressPopup.FinishNowCost)
        {
          _leaderTrainingProgressPopup.Hide();
          IsTouchEnabled = false;
          LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
          Managers.HeroTraining.RushHeroTraining(taskIndex, (response) =>
          {
            if (response.Response.Result)
            {
              // The hide handler is registered before loading.Hide, so the broadcast and
              // completion flow run after the loading popup closes; on failure the loading popup
              // simply closes.
              loading.setOnHide((a) =>
              {
                Messenger.Broadcast("HERO_TRAINING_UPDATED");
                ShowTrainingCompletePopup();
              });
            }

            loading.Hide();
            IsTouchEnabled = true;
          });
        }
        else
        {
          // Not enough gems: a call-to-action popup is built, and its action opens the shop once
          // that popup hides.
          var title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
          var msg = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Training Message", "Get more gems to finish this training.");
          var buttonLBL = LocalizationUtil.getLocalizedString("UI Text/Get Gems", "");
          CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
          popup.Init(title, msg, buttonLBL, null, "HardCurrencyIconLarge");
          popup.setOnAction((x) =>
          {
            popup.setOnHide((a) =>
            {
              Managers.Popup.Shop(2, "shop", "home_screen").Show();
            });
          });

          popup.Show();
          // The progress popup is hidden and then passed to ShowOrQueue.
          _leaderTrainingProgressPopup.Hide();
          _leaderTrainingProgressPopup.ShowOrQueue();
        }
      });

      _leaderTrainingProgressPopup.setOnHide((a) =>
      {
        // Keeps the progress bar here in step with any change made inside the sub-popup.
        TrainingProgressDisplay.Refresh();
      });

      // Set before Show so the later pop animations of this popup skip the hero tween.
      SubPopupOpen = true;
      _leaderTrainingProgressPopup.Show();
    }
    else
    {
      ShowTrainingCompletePopup();
    }
  }

  /// <summary>
  /// Collects the first task: the server completes it, then the hero squad is reloaded before
  /// anything is redrawn.
  /// </summary>
  public void ShowTrainingCompletePopup()
  {
    if (_currentTraining.Count == 0)
    {
      return;
    }

    IsTouchEnabled = false;
    LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
    var commander = Managers.HeroTraining.GetCommander(_currentTraining[0].TaskID1);
    _leaderTrainingCompletePopup.Init(commander);

    Managers.HeroTraining.CompleteHeroTraining(_currentTraining[0].Index, (response) =>
    {
      if (response.Response.Result)
      {
        Managers.HeroTraining.GetHeroSquad((response2) =>
        {
          loading.Hide();
          IsTouchEnabled = true;
          // Only when both calls succeed is the view refreshed and the complete popup shown; a
          // failed squad reload only closes the loading popup.
          if (response2.Response.Result)
          {
            _currentTraining = Managers.HeroTraining.GetCurrentTrainingTasks();
            TrainingProgressDisplay.Refresh();
            UpdateLeader();
            // This popup is turned off and hidden before the complete popup appears.
            this.gameObject.SetActive(false);
            this.Hide();
            _leaderTrainingCompletePopup.Show();
            Messenger.Broadcast("HERO_TRAINING_UPDATED");
          }
        });
      }
      else
      {
        loading.Hide();
        IsTouchEnabled = true;
      }
    });
  }

  private void UpdateLeader()
  {
    // The commander is fetched first because CardID and TrainingLevel drive the next three
    // lookups.
    _commanderData = Managers.HeroTraining.GetCommander(_commanderData.CardID);
    _trainingData = Managers.HeroTraining.GetBoostLevels(_commanderData.CardID);
    // Cost of the next rank; may be null, which RefreshLeaderStats and StartTraining check.
    _trainingRequirements = Managers.HeroTraining.GetTrainingReqForLevel(_commanderData.TrainingLevel + 1);
    _currentRank = _commanderData.TrainingLevel;
    // Island index 0 is passed when there is no source island.
    Hero.Init(_commanderData, _sourceIsland == null ? 0 : _sourceIsland.island);
    RefreshLeaderStats();
    UpdateBonusDisplay();
  }

  private void RefreshLeaderStats()
  {
    // Training time is 0 when there is no next-rank cost.
    int trainingTime = _trainingRequirements != null ? _trainingRequirements.TimeRequired : 0;
    bool IsBeingTrained = false;
    //check if the hero is currently in training
    foreach (var trainingTask in _currentTraining)
    {
      if (trainingTask.TaskID1 == _commanderData.CardID)
      {
        IsBeingTrained = true;
        TrainingProgressDisplay.Init(trainingTask, trainingTime);
        break;
      }
    }

    // Start panel only when the hero is not training and is below max rank.
    StartTrainingPanel.SetActive(!IsBeingTrained && _commanderData.TrainingLevel < _commanderData.BaseCard.maxLevel);
    TrainingProgressDisplay.gameObject.SetActive(IsBeingTrained);

    //Check if the hero is max rank
    MaxTrainingMessage.SetActive(_commanderData.TrainingLevel == _commanderData.BaseCard.maxLevel);
    CurrentAndNextBonusPanel.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.maxLevel);
    MaxBonusPanel.SetActive(_commanderData.TrainingLevel == _commanderData.BaseCard.maxLevel);
    if (!IsBeingTrained && _commanderData.TrainingLevel < _commanderData.BaseCard.maxLevel)
    {
      var ingredient = Managers.Items.GetItem(_trainingRequirements.IngredientID);
      if (ingredient != null)
      {
        ServiceAssetPrefabData asset = ingredient.AssetPrefabSmall != null ? ingredient.AssetPrefabSmall : ingredient.AssetPrefab;
        // The small asset is shown at full scale and the full-size asset at 0.4; the callback
        // applies the scale once loading ends.
        float itemScale = ingredient.AssetPrefabSmall != null ? 1f : 0.4f;

        IngredientIcon.SetCallback((a) =>
        {
          IngredientIcon.transform.localScale = Vector3.one*itemScale;
        });
        IngredientIcon.LoadAsset(asset, "Prefabs/", "Prefabs/LoadWheel");
      }

      var allIngredients = Managers.Items.GetNumItem(_trainingRequirements.IngredientID);
      var qtyRequired = _trainingRequirements.IngredientQuantity;
      // Shows owned/needed, e.g. "3/5" in red, "6/5" in green.
      IngredientText.text = allIngredients + "/" + qtyRequired;
      IngredientText.color = allIngredients < qtyRequired ? Color.red : Color.green;

      LevelRequirementIcon.Init(Managers.Card.GetCardByID(_commanderData.CardID), _commanderData.Level);
      var levelReq = _commanderData.TrainingLevel + 1;
      LevelRequirementText.text = "" + levelReq;
      // Red while the hero's level is below TrainingLevel + 1.
      LevelRequirementText.color = _commanderData.Level < levelReq ? Color.red : Color.green;

      TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Train for Better Bonuses!");
      TrainingMessageText.color = Color.white;
    }
    else if (_commanderData.TrainingLevel == _commanderData.BaseCard.maxLevel)
    {
      TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Max Bonus Achieved!");
      TrainingMessageText.color = Color.yellow;
    }
    else
    {
      TrainingMessageText.text = LocalizationUtil.LocalizeMessage("Training in Progress!");
      TrainingMessageText.color = Color.white;
    }

    // Shows the next rank's training time, 0 when there is none.
    ScreenUtil.ShowCountdown(TrainingTimeText, trainingTime, "", LocalizationUtil.LocalizeUI("Training Time:") + " ");

    // The logo is the unit type's logo for the commander's card.
    Logo.SetSprite(Managers.Card.GetUnitTypeByID(Managers.Card.GetCardByID(_commanderData.CardID).Type).Logo);
  }

  private void UpdateBonusDisplay()
  {
    CurrentBonus.Init(_commanderData, _trainingData, _currentRank, false);
    // The last flag is true only while the cursor is on the hero's actual training rank.
    NextBonus.Init(_commanderData, _trainingData, _currentRank + 1, _currentRank == _commanderData.TrainingLevel);
    MaxBonus.Init(_commanderData, _trainingData, _commanderData.BaseCard.maxLevel, true);

    // Example with maxLevel 5: Previous shows while the cursor is above 1 and Next while it is
    // below 4, so NextBonus can show ranks 2 to 5; both buttons are hidden at max rank.
    PreviousRankButton.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.maxLevel && _currentRank > 1);
    NextRankButton.SetActive(_commanderData.TrainingLevel < _commanderData.BaseCard.maxLevel && _currentRank < _commanderData.BaseCard.maxLevel - 1);
  }
}
