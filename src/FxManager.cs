/*
 * Keeps ten reusable slots for looping particle effects keyed by a caller guid, and passes
 * one-shot effects through to the menu's isle spawner. A looping effect lives only while
 * TriggerLooping keeps being called. Each call resets a two-frame ticker, and Update counts it
 * down and stops emission at zero. Once no particles remain, Update frees the slot and destroys
 * the object. Start must run before TriggerLooping, because the slot array is created there.
 */
using UnityEngine;

class FX
{
    public Vector3 src;
    public Vector3 tgt;
    public int ticker;
    public int guid;
    public GameObject fxObj;
    public ParticleAttractor attractor;

    public void Init()
    {
        ticker = 0;
        // A guid of -1 marks a free slot, which both TriggerLooping and Update test for.
        guid = -1;
        fxObj = null;
        attractor = null;
    }
}

public class FxManager : MonoBehaviour
{
    public enum eFx
    {
        energySurge,
        maxFx
    }
    public GameObject[] templateFx;

    public MenuManager menu;

    FX[] activeFx;

    // Start is called before the first frame update
    void Start()
    {
        activeFx = new FX[10];
        for (int i = 0; i < activeFx.Length; i++)
        {
            activeFx[i] = new FX();
            activeFx[i].Init();
        }
    }

    public void TriggerLooping(eFx fxid, int guid, Vector3 src, Vector3 tgt)
    {
        for (int i = 0; i < activeFx.Length; i++)
		{
            if (activeFx[i].guid == guid)
			{
                activeFx[i].src = src;
                activeFx[i].tgt = tgt;
                // Two frames of life: if no refresh comes next frame, Update's second decrement
                // reaches zero and stops emission.
                activeFx[i].ticker = 2;
                if (activeFx[i].attractor != null)
                {
                    activeFx[i].attractor.targetVec = tgt;
                }
                return;
			}
		}

        // No slot holds this guid, so the first free slot is claimed; with all ten taken the
        // request is dropped.
        for (int i = 0; i < activeFx.Length; i++)
        {
            if (activeFx[i].guid == -1)
            {
                activeFx[i].src = src;
                activeFx[i].tgt = tgt;
                activeFx[i].ticker = 2;
                activeFx[i].guid = guid;

                if (activeFx[i].fxObj == null)
                    activeFx[i].fxObj = Instantiate(templateFx[(int)fxid], src, Quaternion.identity);
                activeFx[i].fxObj.transform.position = src;
                
                activeFx[i].attractor = activeFx[i].fxObj.GetComponent<ParticleAttractor>();
                if (activeFx[i].attractor != null)
                {
                    activeFx[i].attractor.targetVec = tgt;
                }

                ParticleSystem particleSystem = activeFx[i].fxObj.GetComponent<ParticleSystem>();
                if (particleSystem)
                {
                    particleSystem.Play();
                }

                return;
            }
        }
    }

    public void TriggerOneShot(Cell.eType type, Vector3 pos, Quaternion quat, Transform parent)
	{
        // If the spawned object has a vfxOneShot, that component is handed this manager.
        GameObject spawn = menu.isle.Spawn(type, pos, quat, parent);
        if (spawn != null)
		{
            vfxOneShot fx = spawn.GetComponent<vfxOneShot>();
            if (fx != null)
            {
                fx.Init(this);
            }
        }
	}

    public void Despawn(GameObject obj)
	{
        menu.isle.Despawn(obj);
    }

    // Update is called once per frame
    void Update()
    {
        if (activeFx == null)
            return;

        for (int i = 0; i < activeFx.Length; i++)
        {
            // One tick is used per frame; at zero emission stops but live particles play out.
            if (activeFx[i].ticker > 0)
            {
                ParticleSystem particleSystem = activeFx[i].fxObj.GetComponent<ParticleSystem>();

                --activeFx[i].ticker; //Decrement if tick is active
                if (particleSystem)
                {
                    if (activeFx[i].ticker <= 0)
                    {
                        particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                    else if (!particleSystem.isEmitting)
                    {
                        particleSystem.Play();
                    }
                }
            }
            else if (activeFx[i].guid >= 0) //dispose of system when empty
            {
                ParticleSystem particleSystem = activeFx[i].fxObj.GetComponent<ParticleSystem>();
                if (particleSystem && particleSystem.particleCount == 0)
                {
                    activeFx[i].guid = -1;
                    Destroy(activeFx[i].fxObj);
                    activeFx[i].fxObj = null;
                }
            }
        }
    }
}
