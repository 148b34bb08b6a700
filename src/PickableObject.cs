/*
 * Makes an object react to the player's aim. The player script calls Highlight and FeedEnergy on
 * every frame it targets or feeds the object, and each call sets a small counter that Update
 * counts down, so the effect ends shortly after the calls stop. Fed energy grows with frame time
 * and calls Activate once it passes 1. For a totem, Activate completes a tutorial tip, locks the
 * feed button and turns the fed cell into the player cell. The highlight object is scaled by an
 * eased strength with a slow pulse.
 */
using UnityEngine;

public class PickableObject : MonoBehaviour
{
    public enum ePickableType
    {
        Totem, Obelisk, Platform
    }
    public ePickableType type;
    public GameObject highlightObj;
    /// <summary>
    /// The prefab's x scale, read in Start, serves as the base size that the highlight pulse
    /// multiplies.
    /// </summary>
    float highlightScale = 1.0f;
    float energy;
    float highlightStrength;
    /// <summary>
    /// Callers set highlighted and feeding to 2, and each Update subtracts 1, so one call keeps the
    /// state for up to two Updates.
    /// </summary>
    int highlighted;
    int feeding;
    Cell cell;
    IslandGenerator isle;
    MenuManager menu;
    PlayerPicker picker;

    void Start()
    {
        FixRefs();
        if (highlightObj != null)
            highlightScale = highlightObj.transform.localScale.x;
    }

    void OnEnable()
    {
        FixRefs();
    }
    
    /// <summary>
    /// Searches by object name only while a reference is still empty. It runs from Start, OnEnable
    /// and every Update, so the links fill in once the objects exist. An object named "World" must
    /// be present.
    /// </summary>
    void FixRefs()
    {
        GameObject tmp = null;

        if (isle == null)
        {
            tmp = GameObject.Find("World");
            isle = tmp.GetComponent<IslandGenerator>();
        }

        if (menu == null)
        {
            tmp = GameObject.Find("Menu");
            if (tmp)
                menu = tmp.GetComponent<MenuManager>();
        }

        if (picker == null && menu != null)
        {
            picker = menu.playerPicker;
        }
    }

    public float FeedEnergy(Cell c)
    {
        cell = c;
        feeding = 2;
        // With feeding held, energy passes 1 after about one second. After that, Activate runs on
        // every call for as long as energy stays above 1.
        energy += Time.deltaTime;
        if (energy > 1)
        {
            Activate();
        }
        // The player adds this return value to its own energy, so feeding a pickable costs the
        // player nothing.
        return 0;
    }

    public void Highlight()
    {
        highlighted = 2;
    }

    public void Activate()
    {
        switch(type)
        {
            case ePickableType.Totem:
                menu.SetTutorialComplete(TutorialMessage.eTip.AimAtSkull);
                picker.LockInputFeeding();
                isle.SetCell(cell, Cell.eType.Player);
                break;
        }
    }

    private void Update()
    {
        FixRefs();

        // Energy holds while feeding is renewed, and once the counter runs out it decays at the
        // same rate it grew.
        if (feeding > 0)
            feeding--;
        else if (energy > 0)
            energy -= Time.deltaTime;

        if (energy > 0 && type == ePickableType.Totem && feeding > 0)
        {
            if (picker && picker.GetTargetCell() == cell)
                picker.FocusFov(energy);
        }

        if (highlighted > 0)
        {
            highlighted--;
            highlightStrength = Mathf.MoveTowards(highlightStrength, 1, Time.deltaTime * 4.0f);
        }
        else
            highlightStrength = Mathf.MoveTowards(highlightStrength, 0, Time.deltaTime * 4.0f);

        if (highlightObj)
        {
            if(highlightStrength > 0)
            {
                // Ease-out curve: a strength of 0.5 gives 1 - 0.25 = 0.75.
                float scaler = 1 - (1 - highlightStrength) * (1 - highlightStrength);
                // Adds a slow pulse of plus or minus 10% on top of the eased size.
                scaler *= 1.0f + 0.1f * Mathf.Sin(Time.timeSinceLevelLoad);
                highlightObj.transform.localScale = Vector3.one * highlightScale * scaler;
                highlightObj.SetActive(true);
                return;
            }
            highlightObj.SetActive(false);
        }
    }
}
