/*
 * Shows a floating 3D hint over one focused cell, with a message and two option labels, and fades
 * it in and out. Request sets the cell and the text. Each Update keeps the hint visible only while
 * the player picker targets that cell, with a four-second hold after the last match. The alphas
 * move toward their targets at two units per second. When fully faded, the hint is parked far
 * below the scene and its focus is cleared.
 */
using UnityEngine;

public class Hint3D : MonoBehaviour
{
    public TMPro.TextMeshPro messageText;

    public TMPro.TextMeshPro buttonTextGive;
    public TMPro.TextMeshPro buttonTextTake;

    public SpriteRenderer[] sprites;

    MenuManager menu;

    Cell focusCell;

    /// <summary>
    /// Each sprite's authored color is copied once, so fades scale that original alpha instead of
    /// compounding on an already faded value.
    /// </summary>
    Color[] sourceColor;

    // Start is called before the first frame update
    void Start()
    {
        menu = GameObject.Find("Menu").GetComponent<MenuManager>();

        sourceColor = new Color[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
		{
            sourceColor[i] = new Color(
                sprites[i].color.r,
                sprites[i].color.g,
                sprites[i].color.b,
                sprites[i].color.a);
		}

        activeAlpha = 0f;
        targetAlpha = 0f;
        activeAlphaButtons = 0f;
        targetAlphaButtons = 0f;

        //Set position out of the way
        transform.position = Vector3.up * -1000f;
    }

    float targetAlpha = 1f;
    float activeAlpha;

    float targetAlphaButtons = 1f;
    float activeAlphaButtons;

    void SetAlpha(float a, float ba)
	{
        // Ease-out curve 1-(1-a)^2: a=0.5 gives 0.75, so fades change fastest near zero.
        float newA = 1f - (1f - a) * (1f - a);
        float newBA = 1f - (1f - ba) * (1f - ba);

        Color colorText = new Color(1f, 1f, 1f, newA);
        Color colorTextButton = new Color(1f, 1f, 1f, newBA);

        messageText.color = colorText;
        buttonTextGive.color = colorTextButton;
        buttonTextTake.color = colorTextButton;

        for (int i = 0; i < sprites.Length; i++)
		{
            Color colorSprite = sourceColor[i];
            // Sprites follow the button alpha, so they fade together with the option labels.
            colorSprite.a *= newBA;
            sprites[i].color = colorSprite;
        }
    }

	public void Request(Cell cell, string text, string option1, string option2)
	{
        focusCell = cell;
        messageText.text = StringTable.Get(text);
        // A null option leaves the label text null, which Update reads as no buttons, holding
        // their alpha at zero.
        buttonTextGive.text = option1 != null ? StringTable.Get(option1) : null;
        buttonTextTake.text = option2 != null ? StringTable.Get(option2) : null;

		targetAlpha = 1f;
        targetAlphaButtons = 1f;
    }

	public void Dismiss()
	{
		targetAlpha = 0f;
	}

    public Cell FocusCell()
	{
        return focusCell;
	}

    float keepAlive = 0f;

    // Update is called once per frame
    void Update()
    {
        if (activeAlpha <= 0f && targetAlpha == 0f)
		{
            focusCell = null;
            //Set position out of the way
            transform.position = Vector3.up * -1000f;
            SetAlpha(0f, 0f);
        }

        Cell pickCell = menu.playerPicker.GetTargetCell();
        if (pickCell != null && (pickCell == focusCell) && (pickCell.type != Cell.eType.Null))
		{
            targetAlpha = 1f;
        }
        else
		{
            targetAlpha = 0f;
        }
        targetAlphaButtons = buttonTextGive.text != null ? targetAlpha : 0f;

        if (pickCell != null && (pickCell == focusCell))
        {
            // Any frame the picker targets the focus cell, even a Null-typed one, restarts the
            // four-second hold.
            keepAlive = 4f;
        }

        if (keepAlive > 0f)
		{
            keepAlive -= Time.deltaTime;
            targetAlpha = 1f;
		}

        float prevA = activeAlpha;    
        float prevBA = activeAlphaButtons;
        activeAlpha = Mathf.MoveTowards(activeAlpha, targetAlpha, Time.deltaTime * 2f);
        activeAlphaButtons = Mathf.MoveTowards(activeAlphaButtons, targetAlphaButtons, Time.deltaTime * 2f);
        if (activeAlpha != prevA || activeAlphaButtons != prevBA)
            SetAlpha(activeAlpha, activeAlphaButtons);

        //Retarget so it can be set outside script
        targetAlpha = 0f;

        if (focusCell != null && focusCell.type != Cell.eType.Null)
		{
            // Energy sets the give label's scale and its mirror sets the take label's: energy 0
            // gives 0.5 and 1.5, energy 1 gives 1.0 and 1.0.
            float scale = focusCell.energy * 0.5f + 0.5f;
            buttonTextGive.transform.localScale = new Vector3(scale, scale, scale);
            scale = 2f - scale;
            buttonTextTake.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

	private void LateUpdate()
	{
        // The hint follows the picker's zoom only while it is visible or about to be.
        if (activeAlpha > 0f || targetAlpha > 0f)
        {
            gameObject.transform.localScale = Vector3.one * menu.playerPicker.GetZoomScale();
        }
    }
}
