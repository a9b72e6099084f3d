/*
 * Drives one campaign island on the map. It loads a terrain prefab, fills the mission node markers
 * with the campaign's missions and commander portraits, and switches between a gray, still locked
 * look and a white, animated unlocked look. The lock state is kept in a field and applied again
 * when a terrain load finishes. UnlockTween builds a timed sequence that grays the island, fades
 * and flashes it, shakes the camera and pops the nodes back in.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;
using Spine.Unity;


public class MapCampaignView : MonoBehaviour 
{
    public Campaign campaign { get; private set; }
    /// <summary>
    /// Zero when there is no campaign, which makes ShowNodes hide every node.
    /// </summary>
    public int CampaignID { get; private set; }

    public Transform Island;
    public Transform Terrain;
    public MapNodeView[] Nodes;

    public SkeletonAnimation UnlockAnimation;

    // in case the terrain image isn't loaded just yet, we use 
    // this to make sure it gets set to the right thing anyway.
    private bool _isLocked = false;
    public bool IsLocked { 
        get { return _isLocked; } 
        set { SetLocked(value); }
    }

    private int _bundleID = 0;
    private string _TerrainImage = null;

    tk2dSprite[] islandSprites
    {
        get { return Island.GetComponentsInChildren<tk2dSprite>(true); }
    }

    Animator[] islandAnimators
    {
        get { return Island.GetComponentsInChildren<Animator>(true); }
    }

    public void Initialize(Campaign c)
    {
        campaign = c;
        CampaignID = (c == null) ? 0 : campaign.ID;

        if (campaign == null)
            return;

        // The string overload ends by calling HideNodes, so ShowNodes has to run after it for the
        // markers to appear.
        Initialize(c.TerrainImage, c.BundleID);
        ShowNodes();
    }

    public void Initialize(string TerrainImage, int BundleID = 0)
    {
        _TerrainImage = TerrainImage;
        _bundleID = BundleID;

        // Terrain loads only with a name and a positive bundle ID; otherwise the existing Terrain
        // stays.
        if(!string.IsNullOrEmpty(TerrainImage) && BundleID > 0)
        {
            Managers.Assets.loadAsset<GameObject>(TerrainImage, BundleID, (name, prefab) =>
            {
                // The prefab is applied only if it arrived, the slot still exists and no later
                // Initialize changed the name or bundle; otherwise it is destroyed.
                if (prefab != null && Terrain != null && name == _TerrainImage && BundleID == _bundleID)
                {
                    prefab.transform.SetParent(Terrain.parent, false);
                    Destroy(Terrain.gameObject);
                    Terrain = prefab.transform;
                    // Applies the stored lock state again once the new terrain is in place.
                    SetLocked(_isLocked);
                }
                else
                {
                    Destroy(prefab);
                }
            });
        }

        HideNodes();
    }

    public void ShowNodes()
    {
        int count = 0;
        if(CampaignID > 0)
        {
            // Missions fill the nodes in order, and any missions beyond the node count are
            // skipped. The loop below hides the nodes that stay unused.
            foreach (Mission m in Managers.Mission.CampaignMissions(CampaignID))
            {
                Nodes[count].gameObject.SetActive(true);
                Nodes[count].CampaignID = CampaignID;
                Nodes[count].MissionID = m.ID;
                // Only the first filled node is flagged as the campaign's first mission.
                Nodes[count].IsFirstMissionInCampaign = (count == 0);

                Card commander = Managers.Card.GetCardByID(m.CommanderID);
                ScreenUtil.SetSprite(Nodes[count].Portrait, commander.LeaderPictureNode, commander.BundleID, "LeadersBosses", null);
                count++;

                if (count >= Nodes.Length)
                    break;
            }
        }

        for(int i=count; i < Nodes.Length; i++)
        {
            Nodes[i].gameObject.SetActive(false);
        }
    }

    public void HideNodes()
    {
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i].gameObject.SetActive(false);
        }
    }



    public void PlayAnimation()
    {
        foreach (Animator anim in islandAnimators)
        {
            anim.enabled = true;
        }
        foreach (tk2dSprite sprite in islandSprites)
        {
            // Unlike StopAnimation, this plays only the sprite animators that have a default clip.
            if (sprite.GetComponent<tk2dSpriteAnimator>() != null && sprite.GetComponent<tk2dSpriteAnimator>().DefaultClip != null)
            {
                sprite.GetComponent<tk2dSpriteAnimator>().Play();
            }
        }
    }

    public void StopAnimation()
    {
        foreach (Animator anim in islandAnimators)
        {
            anim.enabled = false;
        }
        foreach (tk2dSprite sprite in islandSprites)
        {
            if (sprite.GetComponent<tk2dSpriteAnimator>() != null)
            {
                sprite.GetComponent<tk2dSpriteAnimator>().Stop();
            }
        }
    }




    /// <summary>
    /// Builds the unlock sequence as one flow: the fade-up at 0.3 s, the flash at 1.3 s and the
    /// node pop-ins from 1.6 s.
    /// </summary>
    public AbstractGoTween UnlockTween()
    {
        GoTweenFlow flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        // set island to gray, shader to blend
        foreach (tk2dSprite sprite in islandSprites)
        {
            sprite.color = Color.gray;
            ScreenUtil.SetBlendShader(sprite.GetComponent<MeshRenderer>());
        }

        // hide nodes
        foreach (MapNodeView node in Nodes) {
            node.IsHidden = true;
        }

        // stop the terrain animation
        StopAnimation();

        // && spine animations
        flow.setOnBeginHandler((AbstractGoTween a) =>
        {
            if (UnlockAnimation != null)
            {
                StartCoroutine(ScreenUtil.Play(UnlockAnimation, "Campaign Anlock Animation Island Only", 0));
                Managers.Audio.PlaySound("Map/lanvimex_adventure_world_unlock");
            }
        });

        // fade island from gray
        GoTweenFlow fadeUp = new GoTweenFlow();
        fadeUp.autoRemoveOnComplete = true;
        // At 0.3 s every sprite is set to clear and switched to additive shading before the 0.15 s
        // colour tweens run.
        fadeUp.setOnBeginHandler((AbstractGoTween a) =>
        {
            foreach (tk2dSprite sprite in islandSprites)
            {
                sprite.color = Color.clear;
                ScreenUtil.SetAdditiveShader(sprite.GetComponent<MeshRenderer>());
            }
        });

        foreach (tk2dSprite sprite in islandSprites)
        {
            fadeUp.insert(0, new GoTween(
                sprite,
                0.15f,
                new GoTweenConfig().colorProp("color", new Color(1, 1, 1, 0))
                ));
        }

        // insert fadeUp tween at right time
        flow.insert(0.3f, fadeUp);

        // flash white
        GoTweenFlow flash = new GoTweenFlow();
        flash.autoRemoveOnComplete = true;
        flash.setOnBeginHandler((AbstractGoTween a) =>{
            // Needs a CameraShake component on the main camera.
            Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.3f);
        });
        foreach (tk2dSprite sprite in islandSprites)
        {
            flash.insert(0, new GoTween(
                sprite,
                0.2f,
                new GoTweenConfig().colorProp("color", Color.clear)
                ));
        }
        flow.insert(1.3f, flash);

        // && unhide nodes one at a time
        for (int i = 0; i < Nodes.Length; ++i)
        {
            float delay = 0;
            // Node 1 pops in at 1.6 s, node 2 at 1.7 s and node 0 at 1.8 s; any further nodes have
            // no delay and pop in at 1.6 s.
            switch (i)
            {
                case 0:
                    delay = 0.2f;
                    break;
                case 1:
                    delay = 0;
                    break;
                case 2:
                    delay = 0.1f;
                    break;
            }

            flow.insert(1.6f + delay,
                Nodes[i].PopInTween()
                );
        }

        return flow;
    }

    private void SetLocked(bool locked) {
        _isLocked = locked;

        // Both branches set the blend shader, which also undoes the additive shader that
        // UnlockTween leaves behind.
        if( locked ) {
            foreach ( tk2dSprite sprite in islandSprites ) {
                ScreenUtil.SetBlendShader(sprite.GetComponent<MeshRenderer>());
                sprite.color = Color.gray;
            }
            StopAnimation();
        } else {
            foreach ( tk2dSprite sprite in islandSprites ) {
                ScreenUtil.SetBlendShader(sprite.GetComponent<MeshRenderer>());
                sprite.color = Color.white;
            }
            PlayAnimation();
        }
    }
        
}
