/*
 * Runs the first-person player's aim-and-act loop. Each frame Update drives the controller and
 * camera shake, and during gameplay it reads the feed and drain buttons, raycasts forward to find
 * the target cell, and places the cursor and highlight. It then feeds a pickable object, feeds a
 * flat cell, or drains one, which moves energy between the player and the island. Actions set the
 * feeding, draining and underAttack counters to 2, and the counters count down once per frame, so
 * effects and sounds last a little past the input. When the player is idle, energy drifts to the
 * nearest whole number. Init (run from Start) must come first, because it builds the hint flags
 * and loads energy from the save.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.CrossPlatformInput;
using Rewired;

[RequireComponent(typeof(AudioSource))]
public class PlayerPicker : MonoBehaviour
{
    public IslandGenerator isle;
    public MenuManager menu;

    public Camera cam;
    public AnnwnFirstPersonController annwnFPC;
    public float fovMin = 5;
    public float fovMax = 60;
    public float mouseSensivity = 1;
    public float padSensitivity = 1;

    public GameObject cursor;
    public GameObject cursorFaceOn;
    public GameObject squareHighlight;
    public ParticleSystem vfxFeed;
    public ParticleSystem vfxDrain;

    public AudioClip sfxSoulTransfer;
    public AudioClip sfxSoulCharge;
    public AudioClip sfxDrainStart;
    public AudioClip sfxDrainLoop;
    public AudioClip sfxDrainFail;
    public AudioClip sfxFeedStart;
    public AudioClip sfxFeedLoop;
    public AudioClip sfxHeartbeat;
    public float timeInLevel;
    int feeding;
    int draining;
    int underAttack;
    /// <summary>
    /// Holds one flag per cell type, sized to Cell.eType.NumTypes in Init and indexed by type in
    /// SetHintComplete.
    /// </summary>
    bool[] hintTriggered;
    float fov = 60;
    /// <summary>
    /// The input flags are recomputed every frame. A lock flag makes a held button do nothing until
    /// the button is released, because each lock is cleared whenever its button is up.
    /// </summary>
    bool input_feeding;
    bool input_feeding_lock;
    bool input_draining;
    bool input_draining_lock;
    float energyCurrent;
    float teleportCharge;
    Cell tgtCell;
    /// <summary>
    /// Ranges from 0 to 1. FocusFov sets it, and UpdateFov uses it to narrow the view, then lowers
    /// it by one per second.
    /// </summary>
    float fovFocus;
    int terrainlayermask;

    void Start ()
    {
        Init();
    }

    /// <summary>
    /// Resets zoom and teleport charge, parks the cursor and highlight out of sight, and plays the
    /// soul-transfer sound at the player.
    /// </summary>
    void OnTeleport()
    {
        fov = fovMax;
        teleportCharge = 0;
        cam.fieldOfView = fov;
        HideCursor();
        HideHighlight();
        menu.PlaySFX(ref sfxSoulTransfer, transform.position);
    }

    public Cell GetTargetCell()
    {
        return tgtCell;
    }

    /// <summary>
    /// Serves both as the remaining shake time in seconds and as the shake amplitude, so the shake
    /// shrinks as Update counts it down.
    /// </summary>
    float shakeTimer;
    public void CameraShake(float strength)
    {
        shakeTimer = strength;
    }

    public void Init()
    {
        timeInLevel = 0;
        hintTriggered = new bool[(int)Cell.eType.NumTypes];
        fov = fovMax;
        // A mask with only bit 8 set, so the second raycast in Update can hit objects on layer 8
        // alone.
        terrainlayermask = (1 << 8);

        if (menu.GetCurrentSave() != null)
        {
            energyCurrent = menu.GetCurrentSave().energy;
        }
        else
        {
            // Without a current save the player starts with 5 energy.
            energyCurrent = 5;
        }
    }

    public void LockInputFeeding()
    {
        input_feeding_lock = true;
    }

    public float GetEnergy()
    {
        return energyCurrent;
    }

    /// <summary>
    /// Only the upper end is limited, to the save's maxEnergy, and a current save must exist.
    /// Example: 24 + 3 with a maximum of 25 gives 25.
    /// </summary>
    public void AdjustEnergy(float adjust)
    {
        energyCurrent += adjust;
        if (energyCurrent > menu.GetCurrentSave().stats.maxEnergy)
            energyCurrent = menu.GetCurrentSave().stats.maxEnergy;
    }

    public float GetDrainDifficulty()
    {
        return menu.GetCurrentSave().difficulty;
    }

    public float GetDrainResistance()
    {
        float mod = 1.0f;
        // Halves resistance when the island's last difficulty is 0, for example 1.0 becomes 0.5.
        if (menu.isle.GetLastDifficulty() == 0)
            mod = 0.5f;
        return menu.GetCurrentSave().stats.drainResistance * mod;
    }

    /// <summary>
    /// Takes e only when the player has more than e. Otherwise it empties energy and returns 0, so
    /// the draining caller gets nothing from the final partial amount. Setting underAttack to 2
    /// stops the idle energy rounding for this frame and the next.
    /// </summary>
    public float DrainEnergy(float e)
    {
        underAttack = 2;
        if (energyCurrent > e)
        {
            energyCurrent -= e;
            return e;
        }
        else
        {
            energyCurrent = 0;
        }
        return 0;
    }

    /// <summary>
    /// Same as DrainEnergy, but it holds the rounding of energy in Update for this frame only, so
    /// the energy bar does not glow red.
    /// </summary>
    public float GentlyDrainEnergy(float e)
    {
        // Max keeps a 2 already set by DrainEnergy instead of lowering it to 1.
        underAttack = Mathf.Max(underAttack, 1);
        if (energyCurrent > e)
        {
            energyCurrent -= e;
            return e;
        }
        else
        {
            energyCurrent = 0;

        }
        return 0;
    }

    public void FocusFov(float f)
    {
        fovFocus = Mathf.Clamp(f, 0, 1);
    }

    public void Hide(bool b)
    {
        if(b)
        {
            HideCursor();
            HideHighlight();
        }
        // Toggles the parent object, which turns this object off together with its parent.
        gameObject.transform.parent.gameObject.SetActive(!b);
    }

    public void SetVictoryEffects(float weight)
    {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();
        BloomModel.Settings bloom = ppb.profile.bloom.settings;
        // Weight 0 gives bloom intensity 1 and weight 1 gives 20. The settings value is read,
        // changed and assigned back to the profile.
        bloom.bloom.intensity = Mathf.Lerp(1, 20, weight);
        ppb.profile.bloom.settings = bloom;
    }

    public void SetDeathEffects(float weight)
    {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();
        ColorGradingModel.Settings colorGrading = ppb.profile.colorGrading.settings;
        // Weight 0 gives a colour temperature of 0 and weight 1 gives 100.
        colorGrading.basic.temperature = Mathf.Lerp(0, 100, weight);
        ppb.profile.colorGrading.settings = colorGrading;
    }

    public void SetBokehEffects(float weight)
    {
        PostProcessingBehaviour ppb = cam.gameObject.GetComponent<PostProcessingBehaviour>();
        Vector3 delta = cursor.transform.position - cam.gameObject.transform.position;

        DepthOfFieldModel.Settings dof = ppb.profile.depthOfField.settings;
        // Focuses depth of field at the camera-to-cursor distance, so the cursor's placement
        // decides what is sharp.
        dof.focusDistance = delta.magnitude;
        ppb.profile.depthOfField.settings = dof;
    }

    void HideCursor()
    {
        // Parks the cursors 1000 units below the origin instead of deactivating them; emitters
        // stop emitting but existing particles stay alive.
        cursor.transform.position = new Vector3(0, -1000, 0);
        cursorFaceOn.transform.position = new Vector3(0, -1000, 0);
        vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting);
    }

    void HideHighlight()
    {
        squareHighlight.transform.position = new Vector3(0, -1000, 0);
        squareHighlight.GetComponent<Ripple>().SetCurrentCell(null);
    }

    float ChargeTeleport()
    {
        return 0;
    }

    public float GetZoomScale()
    {
        // Example: fov 60 gives sin 60° × 0.4 ≈ 0.35, and fov 5 gives about 0.035.
        return Mathf.Sin(fov * Mathf.Deg2Rad) * 0.4f;
    }

    void UpdateFov()
    {
        if (menu.GetState() == MenuManager.eState.Gameplay)
        {
            float scroll = CrossPlatformInputManager.GetAxis("Zoom");
            scroll *= mouseSensivity;

            if (scroll != 0)
            {
                // A positive zoom axis lowers fov at 60 degrees per second per unit of axis after
                // sensitivity.
                fov -= scroll * Time.deltaTime * 60;
            }
        }
        else
        {
            // Outside the gameplay state, fov widens by 6 degrees per second until the clamp below
            // stops it at fovMax.
            fov += Time.deltaTime * 6;
        }

        if (fov < fovMin)
            fov = fovMin;
        if (fov > fovMax)
            fov = fovMax;

        // Focus narrows the view and flattens the downward tilt. At fov 60 with focus 0, the field
        // of view is 60 and the pitch is -15°. At focus 1, the field of view is 30 and the pitch
        // is 0.
        cam.fieldOfView = fov * (1 - fovFocus * fovFocus * 0.5f);
        cam.transform.localEulerAngles = new Vector3(cam.fieldOfView * -0.25f * (1 - fovFocus * fovFocus), 0, 0);

        if (fovFocus > 0)
            fovFocus -= Mathf.Min(Time.deltaTime, fovFocus);
    }

    void Update()
    {
        float maxDistance = 30;
        float dt = Time.deltaTime;

        // A zero delta, such as when time is scaled to zero, skips the whole frame, so counters
        // and the camera stay frozen.
        if (dt == 0)
            return;

        if(annwnFPC != null)
            annwnFPC.UpdateManual();

        //Shake
        if (shakeTimer > 0)
        {
            Vector3 shake;
            // Vertical shake is capped at 0.3 units. Each axis samples Perlin noise at its own
            // frequency, so the three axes move independently.
            shake.y = Mathf.Min(Mathf.PerlinNoise(Time.timeSinceLevelLoad * 17, 0) * 0.5f * shakeTimer, 0.3f);
            shake.x = Mathf.PerlinNoise(Time.timeSinceLevelLoad * 11, 0.33f) * 0.1f * shakeTimer;
            shake.z = Mathf.PerlinNoise(Time.timeSinceLevelLoad * 7, 0.66f) * 0.1f * shakeTimer;
            cam.transform.localPosition = shake;
            shakeTimer -= dt;
        }
        else
        {
            cam.transform.localPosition = Vector3.zero;
        }

        //Game hasn't started or is paused :(
        if (!menu.IsInGame())
        {
            HideCursor();
            HideHighlight();
            UpdateFov();
            SetBokehEffects(0);
            // Returning here skips the counter countdown at the end of Update, so feeding,
            // draining and underAttack keep their values until play resumes.
            return;
        }

        //Gameplay
        input_feeding = false;
        // Both input flags start each frame false, so they can only be true in frames where the
        // state is gameplay and the button is held.
        input_draining = false;
        if (menu.GetState() == MenuManager.eState.Gameplay)
        {
            timeInLevel += dt;

            // INPUT
            if (MenuManager.rewPlayer.GetButton("Feed Energy"))
            {
                // After LockInputFeeding, holding feed does nothing until the button is released,
                // which runs the else branch and clears the lock.
                if(!input_feeding_lock)
                    input_feeding = true;
            }
            else
            {
                input_feeding_lock = false;
            }

            if (MenuManager.rewPlayer.GetButton("Drain Energy"))
            {
                if (!input_draining_lock)
                    input_draining = true;
            }
            else
            {
                input_draining_lock = false;
            }

            //Off bridge
            if (gameObject.transform.position.y < 2.0f)
            {
                // Below a height of 2 the player loses 15 energy per second through DrainEnergy,
                // which also marks the player as under attack.
                DrainEnergy(Time.deltaTime * 15);
            }
            //If we are dead, gameover
            if (energyCurrent <= 0)
            {
                // Game over is checked before this frame's feeding or draining, using the energy
                // left from earlier frames and this frame's drop.
                menu.SetState(MenuManager.eState.GameOver);
            }

            //Heartbeat if low
            if (energyCurrent <= 3)
                menu.PlaySFXLoop(ref sfxHeartbeat, transform);

            //Update isle
            isle.UpdateEnvironment(dt, this);

            bool highlighted = false;
            bool magnet = false;
            bool showRipple = false;

            Vector3 targetVec = transform.forward;

            RaycastHit hit;
            // The first ray reaches 90 units and can hit any layer. The second ray hits layer 8
            // only. If both rays land in the same cell, the terrain hit is used. If the object hit
            // first stands in the terrain hit's cell, the terrain hit and that cell are used.
            // Otherwise the first hit stays.
            if (Physics.Raycast(transform.position, targetVec, out hit, 90))
            {
                tgtCell = isle.GetCellAtPosition(hit.point);
                //CHECK PLAYER FIRST
                RaycastHit playerHit;
                if (Physics.Raycast(transform.position, targetVec, out playerHit, 90, terrainlayermask))
                {
                    Cell playerCell = isle.GetCellAtPosition(playerHit.point);
                    if (playerCell == tgtCell)
                    {
                        hit = playerHit;
                    }
                    else
                    {
                        Cell hitcell = isle.GetCellAtPosition(hit.collider.transform.position);
                        if(hitcell == playerCell)
                        {
                            hit = playerHit;
                            tgtCell = hitcell;
                        }
                    }
                }

                // The player's own cell is never kept as a target.
                if (tgtCell != null && tgtCell.type == Cell.eType.Player)
                {
                    tgtCell = null;
                }

                Vector3 clampVec = hit.point;
                Vector3 hitVec = hit.normal;

                Vector3 deltaPos = clampVec - transform.position;
                // A hit beyond 30 units puts the cursor 30 units along the facing direction
                // instead; a hit at 50 units is shown at 30.
                if (deltaPos.sqrMagnitude > maxDistance * maxDistance)
                {
                    clampVec = transform.position + transform.forward * maxDistance;
                }

                Quaternion rot = Quaternion.LookRotation(hitVec, Vector3.up);
                cursor.transform.position = clampVec;
                // The cursor turns toward the surface normal at up to 720 degrees per second
                // instead of snapping.
                cursor.transform.rotation = Quaternion.RotateTowards(cursor.transform.rotation, rot, dt * 720.0f);

                cursorFaceOn.transform.position = clampVec;
                cursorFaceOn.transform.LookAt(transform.position);

                // Nearby hits share the guid that the effects manager keeps the looping energy
                // effect under.
                int guid = ((((int)(hit.point.x)) * isle.size) + ((int)hit.point.z)) * 2; //en gros V3D + random non seedé alors qu'on aurait pu s'en passer
                // Effects start 0.2 units below the player's position.
                Vector3 originOffset = transform.position + Vector3.up * -0.2f;

                if (tgtCell != null)
                {
                    // A non-null ig means the ray hit the island object itself, which the
                    // flat-cell branch requires.
                    IslandGenerator ig = hit.transform.gameObject.GetComponent<IslandGenerator>();
                    PickableObject po = hit.transform.gameObject.GetComponent<PickableObject>();
                    if(po != null)
                    {
                        // A pickable reacts only when its cell's ground height is above zero.
                        if (isle.GetGroundPosPure(tgtCell).y > 0)
                        {
                            po.Highlight();
                            if (annwnFPC != null)
                            {
                                annwnFPC.SetMagnetTarget(hit.collider.bounds.center, clampVec, input_feeding);
                                showRipple = true;
                            }
                            if (input_feeding)
                            {
                                feeding = 2;
                                // FeedEnergy returns 0 but a teleport tops energy up, so it runs
                                // before energy is read; the 0.55 floor keeps the game from ending.
                                energyCurrent = po.FeedEnergy(tgtCell) + energyCurrent;
                                if (energyCurrent < 0.5f)
                                    energyCurrent = 0.55f;
                            }
                        }
                    }
                    else if (tgtCell.flat && ig != null)
                    {
                        highlighted = true;
                        Vector3 tgtPos = isle.GetGroundPosPure(tgtCell);
                        squareHighlight.transform.position = tgtPos;
                        squareHighlight.GetComponent<Ripple>().SetCurrentCell(tgtCell);

                        // Looking at an obelisk requests the lore message for the active island,
                        // using the base tag plus the _P and _N variants.
                        switch (tgtCell.type)
                        {
                            case Cell.eType.Obelisk:
                                string baseTag = menu.GetCurrentSave().FindLore(menu.GetActiveIsland());
                                string tag = baseTag + "_P";
                                string subTag = baseTag + "_N";
                                menu.RequestMessage(tgtCell, baseTag, tag, subTag);
                                break;
                        }

                        if (input_feeding)
                        {
                            // Feeding is refused when energy is at or below 1 or when the cell is
                            // a Hound or Watchman; the player gets a red flash and a fail sound
                            // instead.
                            if (energyCurrent <= 1 || tgtCell.type == Cell.eType.Hound || tgtCell.type == Cell.eType.Watchman)
                            {
                                menu.FlashEnergy(Color.red);
                                menu.PlaySFXLoop(ref sfxDrainFail, transform);
                            }
                            else
                            {
                                menu.SetTutorialComplete(TutorialMessage.eTip.LMB);

                                // start sound
                                if (feeding <= 0)
                                {
                                    menu.PlaySFX(ref sfxFeedStart, transform.position, 0.5f);
                                }
                                menu.PlaySFXLoop(ref sfxFeedLoop, transform, 0.5f);

                                feeding = 2;
                                if (tgtCell.type == Cell.eType.Player)
                                    energyCurrent += ChargeTeleport();
                                else
                                    energyCurrent += isle.FeedCell(tgtCell, Time.deltaTime * menu.GetCurrentSave().stats.feedSpeed);
                                Vector3 tgtForShooter = tgtPos + Vector3.up * -0.05f;
                                // The feed effect runs from just below the player to 0.05 units
                                // below the cell's ground and is keyed by the even guid.
                                menu.fx.TriggerLooping(FxManager.eFx.energySurge, guid, originOffset, tgtForShooter);

                                magnet = true;
                            }
                        }
                        else if (input_draining)
                        {
                            if (tgtCell.type == Cell.eType.Player)
                            {
                            }
                            else if (tgtCell.energy > 0)
                            {
                                menu.SetTutorialComplete(TutorialMessage.eTip.RMB);

                                // start sound
                                if (draining <= 0)
                                {
                                    menu.PlaySFX(ref sfxDrainStart, transform.position);
                                }
                                menu.PlaySFXLoop(ref sfxDrainLoop, transform);

                                draining = 2;
                                float drained = isle.DrainCell(tgtCell, Time.deltaTime * menu.GetCurrentSave().stats.drainSpeed);
                                // DrainCell runs before the full-energy check, so the cell loses
                                // energy even when the player is at maximum; in that case the
                                // drained amount is dropped and the bar flashes.
                                if (energyCurrent >= menu.GetCurrentSave().stats.maxEnergy)
                                    menu.FlashEnergy(menu.energyFullColor);
                                else
                                    energyCurrent += drained;
                                // The drain effect runs the opposite way, from the cell to the
                                // player, under guid + 1 so it stays separate from the feed
                                // effect.
                                menu.fx.TriggerLooping(FxManager.eFx.energySurge, guid + 1, tgtPos, originOffset);

                                magnet = true;
                            }
                        }

                        if (annwnFPC != null)
                        {
                            // The magnet pull needs a clear line of sight from the player to the
                            // cell, but the magnet target is still set so the ripple shows.
                            if (menu.isle.TestLineOfSight(transform.position, tgtCell) != IslandGenerator.eLOS.Clear)
                                magnet = false;
                            annwnFPC.SetMagnetTarget(squareHighlight.transform.position, clampVec, magnet);
                            showRipple = true;
                        }
                    }
                    else
                    {
                        // A cell that is neither a pickable nor a flat island cell is dropped as a
                        // target.
                        tgtCell = null;
                    }
                }
            }
            else
            {
                // With nothing hit, the cursor sits 30 units ahead facing the player, and tgtCell
                // keeps its value from an earlier frame.
                Vector3 clampVec = transform.position + transform.forward * (maxDistance);

                cursor.transform.position = clampVec;
                cursor.transform.LookAt(transform.position);

                cursorFaceOn.transform.position = clampVec;
                cursorFaceOn.transform.LookAt(transform.position);
            }
            // The square highlight stays only in frames where a flat cell was targeted, and the
            // magnet is cleared unless a branch above set it.
            if (!highlighted)
            {
                HideHighlight();
            }
            if (!showRipple && annwnFPC != null)
            {
                annwnFPC.ClearMagnetTarget();
            }
        }

        //Cursor behaviour
        if (feeding > 0)
        {
            //Zoom in
            fov += Time.deltaTime * 2;
            // Feeding takes precedence over draining. Either one widens fov slightly, and
            // UpdateFov later clamps it at fovMax.
            vfxFeed.Play();
            vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            feeding--;
        }
        else if (draining > 0)
        {
            //Zoom in
            fov += Time.deltaTime * 4;
            vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            vfxDrain.Play();
            draining--;
        }
        else
        {
            //Zoom out
            vfxFeed.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            vfxDrain.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            if (underAttack == 0)
            {
                // Idle energy moves to the nearest whole number at one unit per second: 4.7 rises
                // to 5 and 4.3 falls to 4. This is skipped while underAttack is above zero.
                float delta = energyCurrent - Mathf.Floor(energyCurrent);
                if (delta > 0.5f)
                {
                    energyCurrent += Mathf.Min(Time.deltaTime, 1 - delta);
                }
                else
                {
                    energyCurrent -= Mathf.Min(Time.deltaTime, delta);
                }
            }
            if (teleportCharge > 2.5f)
            {
                ChargeTeleport();
            }
            else
            {
                // Teleport charge rounds to the nearest whole number in the same way as energy.
                float delta = teleportCharge - Mathf.Floor(teleportCharge);
                if (delta > 0.5f)
                {
                    teleportCharge += Mathf.Min(Time.deltaTime, 1 - delta);
                }
                else
                {
                    teleportCharge -= Mathf.Min(Time.deltaTime, delta);
                }
            }
        }

        if (teleportCharge > 0)
        {
            menu.PlaySFXLoop(ref sfxSoulCharge, transform, 1 + teleportCharge * 0.3333f);
        }

        UpdateFov();
        SetBokehEffects(1);

        // underAttack counts down last, after the drain checks, so a DrainEnergy call made during
        // the frame is still visible to OnGUI.
        if (underAttack > 0)
            underAttack--;
    }

    public void SetHintComplete(Cell.eType type)
    {
        // Calls made before Init has built the array are ignored.
        if (hintTriggered != null)
            hintTriggered[(int)type] = true;
    }

    public void ResetHints()
    {
        if (hintTriggered != null)
        {
            for (int i = 0; i < hintTriggered.Length; i++)
            {
                hintTriggered[i] = false;
            }
        }
    }

    void OnGUI()
    {
        // Screenshot mode hides the whole energy, timer and tutorial display.
        if (AnnwnFirstPersonController.s_ScreenShotMode)
            return;
        // The bar receives whether underAttack is still above zero, which DrainEnergy and
        // GentlyDrainEnergy set.
        menu.GuiEnergy(energyCurrent, underAttack > 0);
        menu.GuiTimer(timeInLevel);
        menu.GuiTutorial();
    }
}
