/*
 * Tracks a cat's hit points, plays its hurt, low-health and death sequences, and resets health
 * whenever a poly map loads. TakeDamage removes one point and starts an invulnerability coroutine
 * that flashes the cat's colours and then restores its colours and face. A hit taken at zero
 * health starts Death instead. Death plays its sound and tears the cat down through
 * CatPartManager, then respawns it in the editor, reloads the level for the player, or only
 * refills health for an NPC, before it raises the death events. The invulnerable and dying flags
 * ignore overlapping hits and deaths while a sequence runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DOOFUS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Cat
{
  class CatHealth : MonoBehaviour
  {
    public int Health => health;
    private CatControls catControls;
    private CatPartManager catPartManager;

    public string defaultFace = "Neutral";

    /// <summary>
    /// Starting from 2 and dying only on a hit taken at 0, the cat survives two hits and dies on
    /// the third (2 -&gt; 1 -&gt; 0 -&gt; death).
    /// </summary>
    private int health = 2;
    /// <summary>
    /// Measured in seconds of unscaled time, and the count stops while the game is paused.
    /// </summary>
    private float invulnerabilityTime = 1.2f;
    /// <summary>
    /// Minimum number of seconds between two colour toggles in the flash animation.
    /// </summary>
    private float damageColorFlashFrequency = 0.15f;

    public Action DamageTakenAction;
    public Action PreDeathAction; // Used to fire off pipe explosions when the cat dies.
    public Action DeathAction;
    public Action HealthResetAction;
    /// <summary>
    /// Static event that passes the dying instance, so listeners get every cat's death without
    /// holding a reference to each one.
    /// </summary>
    public static Action<CatHealth> StaticDeathAction;

    [SerializeField] private AudioSource healthAudio;
    [SerializeField] private AudioClip[] damageClips;
    [SerializeField] private AudioClip deathClip;

    private void Awake()
    {
      catControls = GetComponent<CatControls>();
      catPartManager = GetComponent<CatPartManager>();
      // Both map-load events reset health, so every freshly loaded map starts the cat at full
      // health.
      PolyMap.MapManager.PolyMapLoadedAction += (_) => SpawnHealthRefill();
      PolyMap.MapManager.PolyMapLoadedToEditorAction += (_) => SpawnHealthRefill();
      defaultFace = "Neutral";
    }

    /// <summary>
    /// Setting invulnerabilityTimeLeft to zero makes any Invulnerability coroutine that is still
    /// running leave its loop on its next frame, which ends the old flash early.
    /// </summary>
    void SpawnHealthRefill()
    {
      health = 2;
      HealthResetAction?.Invoke();
      invulnerabilityTimeLeft = 0f;
      try
      {
        StartCoroutine(SpawnHealthRefillFinishCoroutine());
      }
      catch { }
    }

    IEnumerator SpawnHealthRefillFinishCoroutine()
    {
      // The face reset waits until the end of the frame, and Features is only checked at that
      // point.
      yield return new WaitForEndOfFrame();
      if (catPartManager.Features)
        catPartManager.Features.GetComponent<DOOFUS.ExpressionManager>().TransitionToExpression(defaultFace, 0.1f);
    }

    /// <summary>
    /// Same reset and event as SpawnHealthRefill, but the face changes at once and the
    /// invulnerability timer is left alone.
    /// </summary>
    public void RefillHealth()
    {
      health = 2;
      HealthResetAction?.Invoke();
      if (catPartManager.Features)
        catPartManager.Features.GetComponent<DOOFUS.ExpressionManager>().TransitionToExpression(defaultFace, 0.1f);
    }

    internal void TakeDamage()
    {
      // While a map is loading, damage is dropped entirely and is not queued.
      if (PolyMap.MapManager.LoadingMap) { Debug.Log("Cat refuses to take damage, because the current map is still being loaded."); return; }
      if (!invulnerable && !dying)
      {
        // This event also fires for the hit that kills the cat.
        DamageTakenAction?.Invoke();
        if (health > 0)
        {
          health -= 1;
          StartCoroutine(Invulnerability());
        }
        else
        {
          StartCoroutine(Death());
        }
      }
    }

    /// <summary>
    /// invulnerable stays true for the whole Invulnerability coroutine, so TakeDamage ignores every
    /// hit during that time.
    /// </summary>
    internal bool Invulnerable => invulnerable; private bool invulnerable;
    private float invulnerabilityTimeLeft;
    private IEnumerator Invulnerability()
    {
      invulnerable = true;
      // Hurt expression
      try
      {
        if (!ProphecySystem.Prophet.Prophecising)
          catPartManager.Features?.GetComponent<ExpressionManager>()?.TransitionToExpression("Hurt", 0);
      }
      catch { }
      // Damage sound
      try
      {
        healthAudio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        // Picks a random damage clip and a pitch between 0.9 and 1.1. An empty damageClips makes
        // the index throw, and the catch logs the error.
        healthAudio.PlayOneShot(damageClips[UnityEngine.Random.Range(0, damageClips.Length)]);
      }
      catch (Exception e) { Debug.Log($"Failed to play invulnerability sound: {e}"); }
      // Animation
      invulnerabilityTimeLeft = invulnerabilityTime;
      // Marks the timer value at the last colour toggle. A new toggle happens once more than
      // damageColorFlashFrequency seconds have passed since then.
      var lastCheckoint = invulnerabilityTimeLeft;
      // When redC is false the next toggle paints the flash colour, and when it is true the toggle
      // restores the state colours, so the first toggle is always a flash.
      var redC = false;
      while (invulnerabilityTimeLeft > 0)
      {
        try
        {
          if (lastCheckoint - invulnerabilityTimeLeft > damageColorFlashFrequency)
          {
            if (redC)
            {
              // Only NPCs get a features colour, read from child 3 of the prefab that matches
              // their NPC colour. Non-NPCs pass Color.clear.
              Color npcfeaturesColor = Color.clear;
              if (GetComponent<NPCPathfinder>())
              switch (GetComponent<NPCPathfinder>().npcColor)
              {
                case NPCPathfinder.NPCColor.Red:
                  npcfeaturesColor = catPartManager.redNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
                  break;
                case NPCPathfinder.NPCColor.Green:
                  npcfeaturesColor = catPartManager.greenNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
                  break;
                case NPCPathfinder.NPCColor.Blue:
                  npcfeaturesColor = catPartManager.blueNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
                  break;
              }
              // The body colour comes from the configuration of the cat's current movement state.
              switch (catControls.CurrentState)
              {
                case State.Normal:
                  catControls.ApplyColor(catControls.normalStateConfiguration.color, npcfeaturesColor);
                  break;
                case State.Liquid:
                  catControls.ApplyColor(catControls.liquidStateConfiguration.color, npcfeaturesColor);
                  break;
                case State.Float:
                  catControls.ApplyColor(catControls.floatStateConfiguration.color, npcfeaturesColor);
                  break;
              }
            }
            else if (GetComponent<NPCPathfinder>())
            {
              // NPCs flash by turning fully clear instead of using damageFlashColor.
              catControls.ApplyColor(Color.clear, Color.clear);
            }
            else
            {
              catControls.ApplyColor(catControls.damageFlashColor, Color.clear);
            }
            redC = !redC;
            lastCheckoint = invulnerabilityTimeLeft;
          }
          // Unscaled delta time keeps the window the same length under any time scale.
          if (!PauseScreen.Paused) invulnerabilityTimeLeft -= Time.unscaledDeltaTime;
        }
        catch (Exception e) { if (!PauseScreen.Paused) invulnerabilityTimeLeft -= Time.unscaledDeltaTime; Debug.Log($"Failed to run invulnerability animation: {e}"); } // Prevents softlocks
        // Runs one iteration of the loop per frame.
        yield return new WaitForEndOfFrame();
      }
      // Set it back to normal
      try
      {
        // Runs the same colour restore once after the timer ends, so the cat is not left showing
        // the flash colour.
        Color npcfeaturesColor = Color.clear;
        if (GetComponent<NPCPathfinder>())
          switch (GetComponent<NPCPathfinder>().npcColor)
          {
            case NPCPathfinder.NPCColor.Red:
              npcfeaturesColor = catPartManager.redNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
              break;
            case NPCPathfinder.NPCColor.Green:
              npcfeaturesColor = catPartManager.greenNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
              break;
            case NPCPathfinder.NPCColor.Blue:
              npcfeaturesColor = catPartManager.blueNormalFeaturesPrefab.transform.GetChild(3).GetComponent<SpriteRenderer>().color;
              break;
          }
        switch (catControls.CurrentState)
        {
          case State.Normal:
            catControls.ApplyColor(catControls.normalStateConfiguration.color, npcfeaturesColor);
            break;
          case State.Liquid:
            catControls.ApplyColor(catControls.liquidStateConfiguration.color, npcfeaturesColor);
            break;
          case State.Float:
            catControls.ApplyColor(catControls.floatStateConfiguration.color, npcfeaturesColor);
            break;
        }
      }
      catch (Exception e) { Debug.Log($"Failed to set final invulnerability animation state: {e}"); }
      try
      {
        // Passes true so the low-health face is shown even while a prophecy is running.
        UpdateHealthExpression(true);
      }
      catch { }

      // Cleared last, so hits that land during the restore steps are still ignored.
      invulnerable = false;
    }

    public bool Dying => dying; private bool dying;
    /// <summary>
    /// Kills the cat whatever health it has left, unless a map is loading.
    /// </summary>
    public void Die()
    {
      if (PolyMap.MapManager.LoadingMap) { Debug.Log("Cat refuses to die, because the current map is still being loaded."); return; }
      StartCoroutine(Death());
    }
    private IEnumerator Death()
    {
      // A second call made while a death is already running exits at once.
      if (dying)
        yield break;
      dying = true;

      // True when there is no NPCPathfinder. This flag picks which of the three endings below
      // runs.
      var notNPC = !GetComponent<NPCPathfinder>();
      // Dead Face
      try
      {
        if (!notNPC) // NPC handles different animation setup.
        {
          catPartManager.Features?.GetComponent<ExpressionManager>()?.TransitionToExpression("Dead", 0);
        }
      } catch { }
      PreDeathAction?.Invoke(); // pipe cat pop
      // Death sound
      healthAudio.pitch = 1f;
      healthAudio.clip = deathClip;
      // Sets the death clip into the source's clip slot and plays it, which replaces whatever clip
      // was set before.
      healthAudio.Play();
      // Destroy message (unless we're an npc, in which case destroy us automatically)
      if (notNPC)
      {
        ProphecySystem.Prophet.SaidMessage?.Invoke("Normal");
        ProphecySystem.Writer.StopWriting();
        ProphecySystem.Writer.Hide();
      }
      // Wait for message to disappear before proceeding, or for one frame if we're an npc.
      if (notNPC) yield return new WaitForSecondsRealtime(1);
      else yield return new WaitForEndOfFrame();
      // Destroy catputate
      GetComponent<CatPartManager>().DestroyCat();
      // Refill health for editor respawn
      if (GameObject.Find("Room Editor UI"))
      {
        // respawn cat in editor
        GetComponent<CatPartManager>().SpawnCat();
        // In the room editor the cat is respawned and refilled in place, and no map is reloaded.
        RefillHealth();
      }
      else if (notNPC)
      {
        // Set face back to neutral
        if (catPartManager.Features)
          catPartManager.Features.GetComponent<ExpressionManager>()?.TransitionToExpression("Neutral", 0);
        GetComponent<CatPartManager>().DestroyCat();
        // Reload scene
        if (GameObject.Find("Editor Toggle Parent"))
        {
          PolyMap.MapManager.UnloadAllPolymaps();
          // When the editor toggle exists, the current map is unloaded and reloaded from the same
          // path in Play state.
          PolyMap.MapManager.LoadPolyMap(PolyMap.MapManager.LastLoadedPolyMapPath, PolyMap.State.Play);
        }
        else if (PolyMap.MapManager.LastLoadedPolyMapPath.Contains("Official Maps"))
        {
          // Strips the temporary cache path and one separator to get a relative path. For example,
          // "<cache>/Official Maps/Level" becomes "Official Maps/Level".
          LevelLoadManager.LoadLevel(PolyMap.MapManager.LastLoadedPolyMapPath.Remove(0, Application.temporaryCachePath.Length + 1));
        }
        else
        {
          LevelLoadManager.LoadCommunityLevel(PolyMap.MapManager.LastLoadedPolyMapPath);
        }
        // Points the camera back at the player's head and drops any custom target.
        FollowPlayer.followPlayerHead = true;
        FollowPlayer.customFollowTarget = null;
        GetComponent<CatPartManager>().SpawnCat();
        RefillHealth();
      }
      else // NPCs
      {
        // An NPC's parts were destroyed above and are not respawned here; only its health is
        // refilled.
        RefillHealth();
      }
      // The events fire after the respawn or reload, and dying is cleared only after they have
      // run.
      DeathAction?.Invoke();
      StaticDeathAction?.Invoke(this);
      dying = false;
    }

    public void UpdateHealthExpression(bool overrideProphecisingCheck = false)
    {
      // Without the override, no face update happens while a prophecy is running.
      if (!ProphecySystem.Prophet.Prophecising || overrideProphecisingCheck)
        StartCoroutine(UpdateHealthExpressionCoroutine());
    }

    IEnumerator UpdateHealthExpressionCoroutine() //Coroutine required because refreshes don't always happen in time.
    {
      yield return new WaitForEndOfFrame();
      ExpressionManager exp = null;
      if (catPartManager.Features)
      {
        exp = catPartManager.Features.GetComponent<ExpressionManager>();
      }
      else if (!GetComponent<NPCPathfinder>())
      {
        // A player cat with no Features falls back to the expression manager of the first pipe cat
        // representation found in the scene.
        var pipeCat = FindObjectOfType<PipeSystem.PipeCatRepresentation>();
        if (pipeCat)
        {
          exp = pipeCat.GetComponentInChildren<ExpressionManager>();
        }
      }
      else
      {
        // NPCs never get health faces.
        yield break; // npc
      }
      // Health-based faces are shown only when the default face is Neutral. Any other default face
      // always wins.
      if (defaultFace == "Neutral")
      {
        try
        {
          // The labels count the hits the cat can still take: at 0 one more hit kills it ("1
          // Health Left"), at 1 two hits do, and at 2 it shows Neutral.
          switch (health)
          {
            case 0:
              exp?.TransitionToExpression("1 Health Left", 0.1f);
              break;
            case 1:
              exp?.TransitionToExpression("2 Health Left", 0.1f);
              break;
            default:
              exp?.TransitionToExpression("Neutral", 0.1f);
              break;
          }
        }
        catch { }
      }
      else
      {
        exp?.TransitionToExpression(defaultFace, 0.1f);
      }
    }
  }
}
